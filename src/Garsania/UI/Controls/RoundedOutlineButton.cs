/*
 * Draws a button as one rounded rectangle filled with ButtonFillColor and stroked with a
 * BorderColor pen that is BorderWidth times density wide. While IsAnimateWait is set, both colors
 * are drawn at half their alpha.
 */
using NGraphics;

namespace Garsania.UI.Controls
{
	public class RoundedOutlineButton : RoundedBorderButtonBase
	{
		public RoundedOutlineButton() : base()
		{
		}

		protected override void RoundedRectDrawingFunction(ICanvas canvas, Rect rect)
		{
			// Draw button interior.
			var interiorColor = new NGraphics.Color(
				ButtonFillColor.R, ButtonFillColor.G, ButtonFillColor.B, IsAnimateWait ? ButtonFillColor.A / 2.0 : ButtonFillColor.A);
			var interiorBrush = new SolidBrush(interiorColor);

			// Draw button border.
			var borderPen = new Pen(
				new NGraphics.Color(BorderColor.R, BorderColor.G, BorderColor.B, IsAnimateWait ? BorderColor.A / 2.0 : BorderColor.A),
				RoundedBorderButtonBase.density * this.BorderWidth);

			DrawRoundedRectangle(canvas, rect, interiorBrush, borderPen, this.CornerRadius);
		}
	}
}
