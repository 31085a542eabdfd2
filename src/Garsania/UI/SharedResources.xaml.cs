/*
 * Builds one extra resource in code after the XAML resources load: five foil colors defined in the
 * markup are read back and turned into a vertical NGraphics gradient brush.
 */
using Xamarin.Forms;
using NGraphics;
using Color = Xamarin.Forms.Color;
using Point = NGraphics.Point;
using LinearGradientBrush = NGraphics.LinearGradientBrush;
using GradientStop = NGraphics.GradientStop;

namespace Garsania.UI
{
	public partial class SharedResources : ResourceDictionary
	{
		public SharedResources()
		{
			// Must run before the lookups below, because the colors are read from entries this
			// call loads from the markup.
			InitializeComponent();

			Color red = (Color)this["TCGfoilRed"];
			Color yellow = (Color)this["TCGfoilYellow"];
			Color green = (Color)this["TCGfoilGreen"];
			Color blue = (Color)this["TCGfoilBlue"];
			Color violet = (Color)this["TCGfoilViolet"];

			// Runs from Point.Zero to Point.OneY, so it shades top to bottom. The stops sit a
			// quarter apart, and each Forms color is copied into an NGraphics color one channel at
			// a time.
			var gradBrush = new LinearGradientBrush(
				Point.Zero, 
				Point.OneY, 
				new GradientStop (0.01, new NGraphics.Color(red.R, red.G, red.B, red.A)),
				new GradientStop (0.25, new NGraphics.Color(yellow.R, yellow.G, yellow.B, yellow.A)),
				new GradientStop (0.5, new NGraphics.Color(green.R, green.G, green.B, green.A)),
				new GradientStop (0.75, new NGraphics.Color(blue.R, blue.G, blue.B, blue.A)),
				new GradientStop (0.99, new NGraphics.Color(violet.R, violet.G, violet.B, violet.A))
			);

			this.Add("TCGfoilBrush", gradBrush);
		}
	}
}
