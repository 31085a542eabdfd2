/*
 * Maps the app's Permissions values to Android manifest permission names and checks or requests
 * them at runtime through the main activity. Before Android M, every check passes and every
 * request succeeds at once. A request stores the success and denied callbacks in fields,
 * subscribes to the activity's OnPermissionResult event and asks the system. When the result
 * arrives, OnRequestPermissionsResult unsubscribes, invokes one callback and clears both. If
 * Android advises showing a rationale, the request waits until the user taps OK on a snackbar that
 * shows the reason.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Google.Android.Material.Snackbar;
using Garsania.UI.Platform;

using AndroidPermission = Android.Content.PM.Permission;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.Permission))]
namespace Garsania.Android.Platform
{
    public class Permission : IPermission
    {
        /// <summary>
        /// Holds four entries; looking up a value that is not in the map throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<Permissions, string> androidPermissionMap;
        private Action permissionSuccess;
        private Action permissionDenied;

		public Permission()
        {
            // Android permissions:
            // https://developer.android.com/reference/android/Manifest.permission.html
			androidPermissionMap = new Dictionary<Permissions, string>
			{
				{ Permissions.Camera, Manifest.Permission.Camera },
				{ Permissions.Flashlight, Manifest.Permission.Flashlight },
				{ Permissions.ReadFile, Manifest.Permission.ReadExternalStorage },
				{ Permissions.WriteFile, Manifest.Permission.WriteExternalStorage }
			};
		}

        public bool CanDo(Permissions permission)
        {
            // Runtime permissions exist only from API 23 (M); earlier versions grant permissions
            // at install time.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return true;
            }

            var activity = GarsaniaMainActivity.Instance;
            var permString = androidPermissionMap[permission];
            return activity.CheckSelfPermission(permString) == AndroidPermission.Granted;
        }

        public void RequestPermission(Permissions[] permissions, string reason, Action success = null, Action denied = null)
        {
            // If permission is already granted then call success
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                success?.Invoke();
                return;
            }

            // Android file system permission are not applicable to media only apps
            // https://developer.android.com/guide/topics/media-apps/storage-and-media-permissions#request_write_media_items
            if ((Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu) && (permissions[0] == Permissions.WriteFile))
			{
                success?.Invoke();
                return;
            }

            var perms = new string[permissions.Length];
            for (var i=0; i<permissions.Length; i++)
            {
                perms[i] = androidPermissionMap[permissions[i]];
            }

            permissionSuccess = success;
            permissionDenied = denied;

			var activity = GarsaniaMainActivity.Instance;
            activity.OnPermissionResult += OnRequestPermissionsResult;

            // The rationale decision is based on the first permission only.
            if (activity.ShouldShowRequestPermissionRationale(perms[0]))
			{
                var view = activity.FindViewById(global::Android.Resource.Id.Content);
                var snackbar = Snackbar.Make(
                    view,
                    reason,
                    Snackbar.LengthIndefinite);
                snackbar.SetAction("OK", (v) =>
                {
                    // Request code 0 is used for every request, and the result handler does not
                    // inspect it.
                    activity.RequestPermissions(perms, 0);
                });
                snackbar.Show();
                return;
            }

            activity.RequestPermissions(perms, 0);
        }

		public void OnRequestPermissionsResult(
            object sender,
            int requestCode,
            string[] permissions,
            AndroidPermission[] grantResults)
        {
			var activity = GarsaniaMainActivity.Instance;
			activity.OnPermissionResult -= OnRequestPermissionsResult;

            // The outcome depends on the first grant result alone; for example, results Granted,
            // Denied call success.
            if (grantResults[0] == AndroidPermission.Granted)
            {
                permissionSuccess?.Invoke();
            }
            else
            {
                permissionDenied?.Invoke();
            }

            permissionSuccess = null;
            permissionDenied = null;
        }
	}
}
