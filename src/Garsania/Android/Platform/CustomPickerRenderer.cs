/*
 * Renders CustomPicker as an Android picker with a density-scaled border, the element's background
 * color and a down caret drawn on the right. The background is built when the element is attached
 * and rebuilt whenever the border or background color property changes. The caret is first given a
 * fixed size, then resized with the control's height in OnSizeChanged. The right padding is
 * updated with it so the text stays clear of the caret.
 */
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Garsania.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using Drawable = Android.Graphics.Drawables.Drawable;
using View = Android.Views.View;
using GradientDrawable = Android.Graphics.Drawables.GradientDrawable;
using AndroidX.VectorDrawable.Graphics.Drawable;

[assembly: ExportRenderer(typeof(Garsania.UI.Controls.CustomPicker), typeof(Garsania.Android.Platform.CustomPickerRenderer))]
namespace Garsania.Android.Platform
{
    public class CustomPickerRenderer : PickerRenderer
    {
        /// <summary>
        /// Pixels per density-independent unit, read once for all instances; at 2.0 the border is 2
        /// pixels and the initial right padding is 30.
        /// </summary>
        static float density = global::Android.App.Application.Context.Resources.DisplayMetrics.Density;
        Drawable overlayCaret;

        public CustomPickerRenderer(Context context)
          : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            if(Element is CustomPicker customPicker)
            {
                SetBackground(customPicker.BackgroundColor, customPicker.BorderColor);

                // The caret is kept in a field so OnSizeChanged can resize it once the real height
                // is known.
                overlayCaret = VectorDrawableCompat.Create(global::Android.App.Application.Context.Resources, Resource.Drawable.ui_caret_down_primary_45, GarsaniaMainActivity.Instance.Theme);
                overlayCaret.SetBounds(0, 0, 20, 20);
				// SetCompoundDrawables uses the bounds already set on the drawable, which is why
				// SetBounds comes first.
				Control.SetCompoundDrawables(null, null, overlayCaret, null);
                Control.SetPadding(Control.PaddingStart, Control.PaddingTop, (int)(density * 15f), Control.PaddingBottom);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if(Element is CustomPicker customPicker)
            {
                if(e.PropertyName == CustomPicker.BorderColorProperty.PropertyName || e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                {
                    SetBackground(customPicker.BackgroundColor, customPicker.BorderColor);
                }
            }
        }

		void SetBackground(Color backgroundColor, Color borderColor)
		{
			if (Control != null)
			{
				GradientDrawable gd = new GradientDrawable();
				gd.SetColor(backgroundColor.ToAndroid());
				gd.SetStroke((int)density, borderColor.ToAndroid());
                Control.SetBackground(gd);
			}
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
            base.OnSizeChanged(w, h, oldw, oldh);

			if (overlayCaret != null && Control != null)
			{
				// Scales with height: at h = 120 the caret becomes 30 by 30 pixels and the right
				// padding 40.
				overlayCaret.SetBounds(0, 0, h / 4, h / 4);
                Control.SetCompoundDrawables(null, null, overlayCaret, null);
                Control.SetPadding(Control.PaddingStart, Control.PaddingTop, h / 3, Control.PaddingBottom);
            }
		}
    }
}
