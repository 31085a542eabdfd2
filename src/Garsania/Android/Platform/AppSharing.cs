using Android.App;
using Android.Content;
using Garsania.UI.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.AppSharing))]
namespace Garsania.Android.Platform
{
    public class AppSharing : IAppSharing
    {
        public AppSharing()
        {
        }

        /// <summary>
        /// Opens the system chooser so the user picks the target app. It depends on
        /// GarsaniaMainActivity.Instance being set, since that activity starts the chooser.
        /// </summary>
        public void Share(string text)
        {
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, text);
            var chooserIntent = Intent.CreateChooser(intent, "Share via");
            GarsaniaMainActivity.Instance.StartActivity(chooserIntent); 
        }
    }
}
