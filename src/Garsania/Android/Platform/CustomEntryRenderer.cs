/*
 * Renders the shared CustomEntry control with the stock Android entry renderer, but clears the
 * native control's background to transparent once the control exists.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Garsania.UI.Controls.CustomEntry), typeof(Garsania.Android.Platform.CustomEntryRenderer))]
namespace Garsania.Android.Platform
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context)
          : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetBackgroundColor(Color.Transparent);
            }
        }
    }
}
