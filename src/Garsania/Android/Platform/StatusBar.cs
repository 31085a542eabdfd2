/*
 * Hides and restores the Android status bar by toggling the Fullscreen window flag on the main
 * activity.
 */
using Android.OS;
using Android.Views;
using Garsania.UI.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.StatusBar))]
namespace Garsania.Android.Platform
{
    public class StatusBar : IStatusBar
    {
        WindowManagerFlags originalFlags;

        public StatusBar()
        {
        }

        public void HideStatusBar()
        {
            var activity = GarsaniaMainActivity.Instance;
            var attrs = activity.Window.Attributes;

            // Saved here and written back whole by ShowStatusBar, so any flags set between the two
            // calls are reverted too.
            originalFlags = attrs.Flags;
            attrs.Flags |= WindowManagerFlags.Fullscreen;
            activity.Window.Attributes = attrs;
        }

		public void ShowStatusBar()
		{
            var activity = GarsaniaMainActivity.Instance;
            var attrs = activity.Window.Attributes;

            attrs.Flags = originalFlags;
            activity.Window.Attributes = attrs;
        }
    }
}
