/*
 * Renders FontAwesomeLabel elements on Android as native labels whose typeface switches between
 * two icon fonts loaded from the app's assets. Both typefaces are created once by the static
 * constructor and shared by every renderer instance. ResetFontFace applies the chosen typeface
 * when the renderer is attached to an element and again whenever UseSolidFont changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Garsania.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Garsania.UI.Controls.FontAwesomeLabel), typeof(Garsania.Android.Platform.FontAwesomeLabelRenderer))]
namespace Garsania.Android.Platform
{
	public class FontAwesomeLabelRenderer : LabelRenderer
	{
        /// <summary>
        /// Shared across all renderer instances and set before any instance exists, because the
        /// static constructor runs first.
        /// </summary>
        static Typeface fontAwesomeSolid;
        static Typeface fontAwesomeLight;

		static FontAwesomeLabelRenderer()
		{
			fontAwesomeSolid = Typeface.CreateFromAsset(
                global::Android.App.Application.Context.Assets,
                "fa-solid-900.ttf");
			
            fontAwesomeLight = Typeface.CreateFromAsset(
                global::Android.App.Application.Context.Assets,
                "fa-light-300.ttf");
		}

		public FontAwesomeLabelRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
			ResetFontFace();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
            // Only UseSolidFont triggers a typeface swap; all other property changes are left to
            // the base renderer.
            if (e.PropertyName == FontAwesomeLabel.UseSolidFontProperty.PropertyName)
            {
				ResetFontFace();
			}
		}

		void ResetFontFace()
		{
			var fontAwesomeLabel = Element as FontAwesomeLabel;
			// Control can be null before the native view exists, and Element is null once the
			// renderer is detached; in either case the typeface is left alone.
			if (Control != null && fontAwesomeLabel != null)
			{
				Control.SetTypeface(
                    fontAwesomeLabel.UseSolidFont ? fontAwesomeSolid : fontAwesomeLight,
                    TypefaceStyle.Normal);
			}
		}
	}
}
