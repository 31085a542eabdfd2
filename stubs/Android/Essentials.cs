// Stands in for Xamarin.Essentials on the phone: Platform, Connectivity (the phone is on Wi-Fi), Launcher, Email
// and Share (hand over to another app), MediaPicker (the device answers with a file), FileSystem.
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
        /// <summary>The phone is on Wi-Fi with internet.</summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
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

    public static class FileSystem
    {
        public static string CacheDirectory => Application.Context.CacheDir.AbsolutePath;
    }

    public class FileBase
    {
        public FileBase(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class EmailAttachment : FileBase { public EmailAttachment(string fullPath) : base(fullPath) { } }
    public class ShareFile : FileBase { public ShareFile(string fullPath) : base(fullPath) { } }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    /// <summary>Hands the message to the mail app (Context.OtherAppStarted).</summary>
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var intent = new Intent().SetAction(Intent.ActionSend).SetType("message/rfc822").PutExtra(Intent.ExtraSubject, message.Subject ?? "").PutExtra(Intent.ExtraText, message.Body ?? "");
            foreach (var a in message.Attachments) intent.PutExtra(Intent.ExtraStream, new Uri(a.FullPath).AbsoluteUri);
            Application.Context.StartActivity(intent.SetFlags(ActivityFlags.NewTask));
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    /// <summary>Offers the file to the phone's other apps through the share chooser (Context.OtherAppStarted).</summary>
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            var send = new Intent().SetAction(Intent.ActionSend).SetType("application/octet-stream").PutExtra(Intent.ExtraStream, new Uri(request.File.FullPath).AbsoluteUri);
            Application.Context.StartActivity(Intent.CreateChooser(send, request.Title).SetFlags(ActivityFlags.NewTask));
            return Task.CompletedTask;
        }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult : FileBase { public FileResult(string fullPath) : base(fullPath) { } }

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
