// Stands in for Xamarin.Essentials' Email, Share and FileSystem on the phone: a composed email or a
// shared file is handed to another app as a send intent (Context.OtherAppStarted), as Essentials does.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Xamarin.Essentials
{
    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var intent = new Intent().SetAction(Intent.ActionSend).SetType("message/rfc822")
                .PutExtra("android.intent.extra.SUBJECT", message.Subject ?? "").PutExtra(Intent.ExtraText, message.Body ?? "");
            foreach (var attachment in message.Attachments ?? Enumerable.Empty<EmailAttachment>())
                intent.PutExtra("android.intent.extra.STREAM", attachment.FullPath);
            Application.Context.StartActivity(Intent.CreateChooser(intent, "Send email").SetFlags(ActivityFlags.NewTask));
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            var intent = new Intent().SetAction(Intent.ActionSend).SetType(Path.GetExtension(request.File.FullPath) == ".csv" ? "text/csv" : "text/plain")
                .PutExtra("android.intent.extra.STREAM", request.File.FullPath);
            Application.Context.StartActivity(Intent.CreateChooser(intent, request.Title).SetFlags(ActivityFlags.NewTask));
            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        public static string CacheDirectory => Application.Context.CacheDir.AbsolutePath;
    }
}
