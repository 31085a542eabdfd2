/*
 * Android entry activity that boots the native vision libraries and the Xamarin.Forms UI, then
 * hands control to the shared app. OnCreate publishes itself as the static instance, loads the
 * native libraries, initialises the platform plugins and Forms, builds the app, checks whether the
 * launch came from a push message, and finally loads the app. The permission-result and
 * back-button overrides pass those events on to plugins that need them.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Java.Lang;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Garsania.Android.Platform;
using FFImageLoading;
using FFImageLoading.Forms.Platform;
using FFImageLoading.Config;
using Android.Views;
using Plugin.Settings;
using Android.Content.Res;
using Android.Media;
using Android;
using Android.Hardware;
using Java.IO;
using Camera = Android.Hardware.Camera;
using Android.Graphics;
using NControl.Droid;

namespace FalconAndroid
{
  [Activity(Name = "com.elrefen.elrefen.MainActivity", Exported = false, Label = "ElreFen", Icon = "@drawable/ic_launcher", Theme = "@style/Theme.Main", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
  public class MainActivity : GarsaniaMainActivity
  {
    protected override void OnCreate(Bundle savedInstanceState)
    {
      // Set before any other initialisation, so code reached later in startup can already find
      // this activity through the shared static.
      GarsaniaMainActivity.Instance = this;
      Log.Debug("MainActivity", $"MainActivity being created after {SplashActivity.appStartupStopwatch.ElapsedMilliseconds}ms.");

      // A load failure is only logged, so startup continues without the native libraries.
      try
      {
        JavaSystem.LoadLibrary("opencv_java4");
        JavaSystem.LoadLibrary("FalconEye");
      }
      catch (System.Exception e)
      {
        Log.Error("MainActivity", "Error on LoadLibrary of FalconEye: " + e.Message);
      }
      if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
      {
        // A builder with nothing enabled yields a VM policy with no detections, which replaces any
        // stricter policy for the process.
        StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
        StrictMode.SetVmPolicy(builder.Build());
      }

      FcmMessageService.RegisterOreoNotificationChannel(this);
      Xamarin.Essentials.Platform.Init(this, savedInstanceState);
      Analytics.Init(this);
      base.OnCreate(savedInstanceState);

      // Force app to stay awake
      Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

      Rg.Plugins.Popup.Popup.Init(this);

      // Forms must be initialised before the App is constructed on the following lines.
      Forms.Init(this, savedInstanceState);

      NControlViewRenderer.Init();

      CachedImageRenderer.Init(false);
      var app = new FalconUI.App(SplashActivity.appStartupStopwatch);

      // Notification Clicked
      if (Intent.Extras != null)
      {
        // A launch intent carrying an FCM message id counts as a notification tap; without one,
        // nothing is signalled.
        var messageId = Intent.Extras.GetString("google.message_id");
        if (!string.IsNullOrEmpty(messageId))
        {
          Log.Debug("MainActivity", "Push Message Id found: " + messageId + ", triggering NotificationClicked()");
          app.NotificationClicked();
        }
      }

      DatabaseUpdateService.CancelScheduledServices();
      
      LoadApplication(app);

    }

    protected override void OnStart()
    {
      base.OnStart();
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
    {
      // Xamarin.Essentials receives the result first so its pending permission requests can
      // complete.
      Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
      base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }

#pragma warning disable CS0672
    [Obsolete]
    public override void OnBackPressed()
    {
      // The default back handling is passed as a callback for the popup plugin to invoke.
      Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
    }
#pragma warning restore CS0672

  }
}
