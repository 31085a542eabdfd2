/*
 * Base activity that rebroadcasts Android's permission-request and activity-result callbacks as
 * .NET events, so other classes can react without subclassing the activity. The static Instance
 * field is the handle the other platform classes use to reach the current activity.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace  Garsania.Android.Platform
{
    public class GarsaniaMainActivity : FormsAppCompatActivity
    {
        public delegate void PermissionResultHandler(
            object sender,
            int requestCode,
            string[] permissions,
            global::Android.Content.PM.Permission[] grantResults);

        public static GarsaniaMainActivity Instance;
        public event PermissionResultHandler OnPermissionResult;

        public override void OnRequestPermissionsResult(
            int requestCode,
            string[] permissions,
            global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Subscribers run after the base handling; if there are no subscribers, the result is
            // simply dropped.
            OnPermissionResult?.Invoke(this, requestCode, permissions, grantResults);
        }

        public event Action<int, Result, Intent> ActivityResult;
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
            ActivityResult?.Invoke(requestCode, resultCode, data);
		}
	}
}
