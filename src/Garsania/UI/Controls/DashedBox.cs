/*
 * Draws a dashed rectangle outline in LineColor. Its line width, dash length and gap are scaled by
 * the Android display density. An inner NControlView does the drawing and serves as the content.
 * Setting LineColor through the property invalidates that view so it redraws.
 */
using NGraphics;
using NControl.Abstractions;
using System.Collections.Generic;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Garsania.UI.Controls
{
    public class DashedBox : NControlView
    {
        /// <summary>
        /// Read once from the Android application context when the class is first used, so this
        /// type depends on Android.
        /// </summary>
        static double density = global::Android.App.Application.Context.Resources.DisplayMetrics.Density;

        public static BindableProperty LineColorProperty = BindableProperty.Create(
            propertyName: nameof(LineColor),
            returnType: typeof(Color),
            declaringType: typeof(DashedBox),
            defaultValue: Color.Gray,
            propertyChanged: (bindable, oldValue, newValue) => ((DashedBox)bindable).LineColor = (Color)newValue);

        private NControlView box;

        private const double LINE_WIDTH = 1.0;
        private const double LINE_DASH_LENGTH = 4.0;
        private const double LINE_DASH_SPACE = 2.0;

        public DashedBox()
        {
            box = new NControlView
            {
                DrawingFunction = (canvas, rect) =>
                {
                    // Values are in density-independent units. At density 2 this gives a 2-pixel
                    // line with 8-pixel dashes and 4-pixel gaps.
                    var lineWidth = DashedBox.density * LINE_WIDTH;
                    var pen = new NGraphics.Pen(new NGraphics.Color(LineColor.R, LineColor.G, LineColor.B, LineColor.A), lineWidth);
                    pen.DashPattern = new List<float> { (float)(DashedBox.density * LINE_DASH_LENGTH), (float)(DashedBox.density * LINE_DASH_SPACE) };
                    // Pulls the rectangle in by the line width on every side so the stroke sits
                    // inside the view's bounds.
                    rect.Inflate(new NGraphics.Size(-lineWidth, -lineWidth));
                    canvas.DrawRectangle(rect, pen, null);
                }
            };
            Content = box;
        }

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set
            {
                SetValue(LineColorProperty, value);
                // Forces the inner view to redraw with the new color. This happens only when the
                // color is set through this property.
                box.Invalidate();
            }
        }


    }
}
