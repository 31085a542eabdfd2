/*
 * Launcher activity that shows the splash theme and immediately starts MainActivity, copying
 * across any extras it was launched with. Because NoHistory is set, it does not stay on the back
 * stack.
 */
using System.Diagnostics;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;


namespace FalconAndroid
{
    [Activity(
		Theme = "@style/Theme.Splash",
    		MainLauncher = true,
		Icon = "@drawable/ic_launcher",
		Label = "ElreFen",
		ScreenOrientation = ScreenOrientation.Portrait,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation,
		NoHistory = true,
		Exported = true,
		Name = "com.elrefen.elrefen.SplashActivity")]
    public class SplashActivity : Android.App.Activity
    {
		/// <summary>
		/// Starts when the class is first initialized, before the first OnCreate; it is public so
		/// other code can read the elapsed startup time.
		/// </summary>
		public static Stopwatch appStartupStopwatch;

		static SplashActivity()
		{
			appStartupStopwatch = new Stopwatch();
			appStartupStopwatch.Start();
		}

		// Launches the main activity
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Intent startupActivity = new Intent(this, typeof(MainActivity));
			if (Intent != null && Intent.Extras != null)
			{
				// Without this copy, MainActivity would not see the launch intent's data.
				startupActivity.PutExtras(Intent.Extras);
			}
			StartActivity(startupActivity);
		}
	}
}
