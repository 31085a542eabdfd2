/*
 * Draws an embedded image inside a frame with an outer BorderColor band and an inner white band.
 * Setting BannerSource loads the image and triggers remeasure and redraw; OnMeasure sizes the
 * control to the image's aspect ratio, and Draw paints the frame and fits the image inside it.
 */
using NControl;
using NGraphics;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Garsania.UI.Controls
{
    public class BannerButton : BaseNControlButton
    {
        private IImage banner;
        private string bannerSource;
        public override double ClickAnimationScale => 0.95;

        /// <summary>
        /// A new value routes back through the BorderColor setter, so colours from bindings or
        /// styles also trigger a redraw.
        /// </summary>
        public static BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color),
            typeof(BannerButton), Color.White, defaultBindingMode: BindingMode.TwoWay,

            propertyChanged: (bindable, oldValue, newValue) => { ((BannerButton) bindable).BorderColor = (Color) newValue; });

        public Color BorderColor
        {
            get { return (Color) GetValue(BorderColorProperty); }
            set
            {
                SetValue(BorderColorProperty, value);
                Invalidate();
            }
        }
        
        public string BannerSource
        {
            get { return bannerSource; }
            set
            {
                bannerSource = value;
                // Clearing only needs a redraw. A new image can change the size request, so measure
                // is invalidated, and it is redrawn for when the size stays the same.
                if (string.IsNullOrEmpty(bannerSource))
                {
                    banner = null;
                    Invalidate();
                }
                else
                {
                    banner = EmbeddedResource.LoadImage(bannerSource);
                    InvalidateMeasure();
                    Invalidate();
                }
            }
        }

        public BannerButton()
        {
            bannerSource = string.Empty;
            // Replaces the property's white default, so a new button starts with a red border.
            BorderColor = Color.Red;
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (banner != null)
            {
                var aspectRatio = banner.Size.Width / banner.Size.Height; // width/height

                var widthAtFullHeight = heightConstraint * aspectRatio;

                var heightAtFullWidth = widthConstraint / aspectRatio;

                // Picks the largest image-shaped size fitting both constraints. Example: 200x100
                // image (ratio 2), constraints 300x400: 800 wide at full height is too wide, so it
                // requests 300x150; constraints 300x100 give 200, which fits, so it requests
                // 200x100.
                return (widthAtFullHeight > widthConstraint)
                    ? new SizeRequest(new Xamarin.Forms.Size(widthConstraint, heightAtFullWidth))
                    : new SizeRequest(new Xamarin.Forms.Size(widthAtFullHeight, heightConstraint));
            }

            return base.OnMeasure(widthConstraint, heightConstraint);
        }

        public override void Draw(ICanvas canvas, NGraphics.Rect rect)
        {
            base.Draw(canvas, rect);

            var borderColor = new NGraphics.Color(BorderColor.R, BorderColor.G, BorderColor.B, BorderColor.A);
            canvas.FillRectangle(rect, borderColor);
            // Shrinks 2 units per side; the white fill leaves a 2-unit BorderColor band.
            rect.Inflate(new NGraphics.Size(-2, -2));
            
            canvas.FillRectangle(rect, Colors.White);
            
            // A second shrink leaves a white margin around the image.
            rect.Inflate(new NGraphics.Size(-2, -2));

            if (banner != null) canvas.DrawImage(banner, rect, 1.0);
        }
    }
}
