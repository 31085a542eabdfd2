// Stands in for Xamarin.Essentials on the phone: Platform, Connectivity (the phone's network, which the device can
// change), Launcher (hands the URL to another app), MediaPicker (the device answers with a file) and FileResult.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        // Essentials asks for no permissions itself here, so it has no request waiting for this answer.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }
    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles) { NetworkAccess = access; ConnectionProfiles = connectionProfiles; }
        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        static ConnectionProfile[] profiles = { ConnectionProfile.WiFi };

        /// <summary>The phone starts on Wi-Fi with internet.</summary>
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => profiles;
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>The phone's network changes (the device's doing).</summary>
        public static void Change(NetworkAccess access, params ConnectionProfile[] connectionProfiles)
        {
            NetworkAccess = access;
            profiles = connectionProfiles;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access, connectionProfiles));
        }
    }

    public static class Launcher
    {
        /// <summary>Hands the URL to the app that views it (Context.OtherAppStarted).</summary>
        public static Task OpenAsync(Uri uri)
        {
            Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)).SetFlags(ActivityFlags.NewTask));
            return Task.CompletedTask;
        }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    /// <summary>Shows the phone's picker and waits until the user chooses a file (Choose) or backs out (Choose(null)).</summary>
    public static class MediaPicker
    {
        static TaskCompletionSource<string> picker;

        /// <summary>True while a picker is open.</summary>
        public static bool IsOpen => picker != null;

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Open();
        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Open();

        static async Task<FileResult> Open()
        {
            var open = picker = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var path = await open.Task;
            return path == null ? null : new FileResult(Path.GetFullPath(path));
        }

        /// <summary>The user's choice in the open picker; false when none is open.</summary>
        public static bool Choose(string path)
        {
            var open = picker;
            picker = null;
            return open?.TrySetResult(path) ?? false;
        }
    }
}
