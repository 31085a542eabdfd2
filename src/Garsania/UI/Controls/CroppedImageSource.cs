/*
 * Carries an image address and four crop margins as an ImageSource. It holds these values only and
 * does no cropping itself.
 */
using System;
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
	public class CroppedImageSource : ImageSource
	{
		public Uri Uri { get; set; }
        public double LeftPercent { get; set; }
        public double TopPercent { get; set; }
        public double RightPercent { get; set; }
        public double BottomPercent { get; set; }

        public CroppedImageSource (String url, double leftPercent = 0, double topPercent = 0, double rightPercent = 0, double bottomPercent = 0)
		{
			// The Uri constructor throws on a null or malformed url.
			Uri = new Uri (url);
            LeftPercent = leftPercent;
            TopPercent = topPercent;
            RightPercent = rightPercent;
            BottomPercent = bottomPercent;
		}
	}
}
