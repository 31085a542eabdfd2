using System;
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
    /// <summary>
    /// Round icon button: an outline button whose text is a Font Awesome glyph (FAIcon), measured
    /// square and with its corners rounded to a circle.
    /// </summary>
    public class CircularButtonControl : RoundedOutlineButton
    {
        public static BindableProperty FillColorProperty = ButtonFillColorProperty;

        public CircularButtonControl() : base()
        {
            TextColor = Color.White;
        }

        public Color FillColor
        {
            get { return ButtonFillColor; }
            set { ButtonFillColor = value; }
        }

        public string FAIcon
        {
            get { return Text; }
            set { Text = value; }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Size request = base.OnMeasure(widthConstraint, heightConstraint).Request;
            double side = Math.Max(request.Width, request.Height);
            return new SizeRequest(new Size(side, side));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            CornerRadius = (int)(Math.Min(width, height) / 2);
        }
    }
}
