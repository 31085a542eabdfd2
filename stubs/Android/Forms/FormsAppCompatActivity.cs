// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: LoadApplication makes the
// app current and starts it; the back key goes to its pages first.
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AppCompatActivity
	{
		protected void LoadApplication(Application application)
		{
			HeadlessPlatform.Activity = this;
			Application.SetCurrentApplication(application);
			application.SendStart();
			HeadlessPlatform.Update();
		}

		public override void OnBackPressed()
		{
			if (!HeadlessPlatform.SendBackButtonPressed()) base.OnBackPressed();
		}
	}
}
