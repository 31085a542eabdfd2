// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: LoadApplication makes the
// app current, OnStart starts it; the back key goes to its pages first.
using System;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AppCompatActivity
	{
		Application application;

		protected void LoadApplication(Application application)
		{
			this.application = application;
			SetContentView(HeadlessPlatform.Root = new global::Android.Widget.FrameLayout(this));
			Application.SetCurrentApplication(application);
		}

		protected override void OnStart()
		{
			base.OnStart();
			application?.SendStart();
		}

		[Obsolete]
		public override void OnBackPressed()
		{
			if (!HeadlessPlatform.SendBackButtonPressed()) base.OnBackPressed();
		}
	}
}
