/*
 * Draws a button as filled shapes with no stroke. The border color or brush fills the whole
 * rectangle, then the fill color is painted over a smaller inset rectangle, so the uncovered ring
 * reads as the border. When ShowWideBar is set, the left inset grows to 1.5 times the scaled
 * corner radius and the interior's left corners are square, leaving a wide bar on the left. The
 * label padding is recalculated to match. Changing either bindable property invalidates the drawn
 * shape so it repaints.
 */
using System;
using NGraphics;
using Xamarin.Forms;
using Brush = NGraphics.Brush;
using Point = NGraphics.Point;
using Rect = NGraphics.Rect;

namespace Garsania.UI.Controls
{
	public class RoundedFillButton : RoundedBorderButtonBase
	{
		/// <summary>
		/// Transparent, zero-width pen so shapes are only filled, never stroked.
		/// </summary>
		private static NGraphics.Pen invisiblePen;
		/// <summary>
		/// Wide bar width as a multiple of CornerRadius: scaled by density when drawing, unscaled
		/// in the label padding.
		/// </summary>
		private const double WIDE_BORDER_FACTOR = 1.5;

		static RoundedFillButton()
		{
			invisiblePen = new NGraphics.Pen(NGraphics.Colors.Black.WithAlpha(0), 0);

			ShowWideBarProperty = BindableProperty.Create("ShowWideBar", typeof(Boolean), typeof(RoundedFillButton), false, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
			{
				var button = (RoundedFillButton)bindable;

				// Padding must be recomputed before the repaint, since the bar changes the label's
				// left inset.
				button.LabelPadding = button.CalculateLabelPadding();

				button.roundedRect.Invalidate();
			});

			// Null by default, which makes drawing fall back to BorderColor.
			BorderBrushProperty = BindableProperty.Create("BorderBrush", typeof(Brush), typeof(RoundedFillButton), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
			{
				((RoundedFillButton)bindable).roundedRect.Invalidate();
			});
		}

		public RoundedFillButton() : base()
		{
		}

		protected override void RoundedRectDrawingFunction(ICanvas canvas, Rect rect)
		{
			// Draw button border.
			Brush localBorderBrush = this.BorderBrush != null ? BorderBrush : new SolidBrush(
			new NGraphics.Color(BorderColor.R, BorderColor.G, BorderColor.B, IsAnimateWait ? BorderColor.A / 2.0 : BorderColor.A));
			// While IsAnimateWait is set, the border and interior colors are drawn at half their
			// alpha.
			DrawRoundedRectangle(canvas, rect, localBorderBrush, invisiblePen, CornerRadius);

			// Draw button interior.
			var interiorBrush = new SolidBrush(new NGraphics.Color(
				ButtonFillColor.R, ButtonFillColor.G, ButtonFillColor.B, IsAnimateWait ? ButtonFillColor.A / 2.0 : ButtonFillColor.A));
			double borderWidthScaled = RoundedBorderButtonBase.density * this.BorderWidth;
			// Example: density 2, CornerRadius 10, BorderWidth 1 and rect (0,0,200,50) give an
			// interior of (2,2,196,46) normally, or (30,2,168,46) with the wide bar.
			double leftInsetScaled = ShowWideBar
				? RoundedBorderButtonBase.density * this.CornerRadius * WIDE_BORDER_FACTOR
				: borderWidthScaled;
			var interiorRect = new Rect(
				rect.X + leftInsetScaled,
				rect.Y + borderWidthScaled,
				rect.Width - leftInsetScaled - borderWidthScaled,
				rect.Height - borderWidthScaled * 2);
			// Square left corners make the interior meet the wide bar flush.
			if (this.ShowWideBar)
			{
				DrawSquareLeftRoundedRectangle(canvas, interiorRect, interiorBrush, invisiblePen, this.CornerRadius);
			}
			else
			{
				DrawRoundedRectangle(canvas, interiorRect, interiorBrush, invisiblePen, this.CornerRadius);
			}
		}

		/// <summary>
		/// Traces a closed path with straight left corners and curved top-right and bottom-right
		/// corners, each curve spanning the density-scaled radius.
		/// </summary>
		private static void DrawSquareLeftRoundedRectangle(ICanvas canvas, Rect rect, Brush backgroundBrush, NGraphics.Pen borderPen, int cornerRadius)
		{
			double radiusScaled = RoundedBorderButtonBase.density * cornerRadius;
			double x = rect.X;
			double y = rect.Y;
			double width = rect.Width;
			double height = rect.Height;
			canvas.DrawPath(
				new PathOp[]
				{
					new MoveTo(x, y),
					new LineTo(x + width - radiusScaled, y),
					new CurveTo(new Point(x + width - radiusScaled, y), new Point(x + width, y), new Point(x + width, y + radiusScaled)),
					new LineTo(x + width, y + height - radiusScaled),
					new CurveTo(new Point(x + width, y + height - radiusScaled), new Point(x + width, y + height), new Point(x + width - radiusScaled, y + height)),
					new LineTo(x, y + height),
					new LineTo(x, y),
					new ClosePath(),
				},
				borderPen,
				backgroundBrush);
		}

		#region Bindable Properties

		public static BindableProperty ShowWideBarProperty;
		public bool ShowWideBar
		{
			get => (bool)GetValue(ShowWideBarProperty);
			set => SetValue(ShowWideBarProperty, value);
		}

		public static BindableProperty BorderBrushProperty;
		public Brush BorderBrush
		{
			get => (Brush)GetValue(BorderBrushProperty);
			set => SetValue(BorderBrushProperty, value);
		}

		#endregion

		#region Overridden Methods

		protected override Thickness CalculateLabelPadding()
		{
			if (ShowWideBar)
			{
				return new Thickness(this.CornerRadius * WIDE_BORDER_FACTOR, this.BorderWidth, this.BorderWidth, this.BorderWidth);
			}
			else
			{
				return base.CalculateLabelPadding();
			}
		}

		#endregion
	}
}
