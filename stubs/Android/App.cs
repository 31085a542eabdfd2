// Stands in for the phone (Mono.Android): activities and their stack, the application, permissions,
// notifications, the job scheduler and the download manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA", Flashlight = "android.permission.FLASHLIGHT",
                ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE", WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed class Resource
    {
        public sealed class Id { public const int Content = 0x01020002; }
    }
}

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();

        /// <summary>Delivers a broadcast to the app's receivers whose IntentFilter names its action, on the main thread.</summary>
        internal static void SendBroadcast(Intent intent, SynchronizationContext mainThread)
        {
            var receivers = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>() is BroadcastReceiverAttribute b && b.Enabled
                            && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in receivers)
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                if (mainThread != null) mainThread.Post(_ => receiver.OnReceive(Context, intent), null);
                else receiver.OnReceive(Context, intent);
            }
        }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly HashSet<string> grantedPermissions = new HashSet<string>();
        FrameLayout content;

        /// <summary>The activities started and not finished, the top one last.</summary>
        public static IReadOnlyList<Activity> Stack => stack;

        public Intent Intent { get; set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public Resources.Theme Theme { get; } = new Resources.Theme();
        public Window Window { get; } = new Window();
        public Android.Media.Stream VolumeControlStream { get; set; }

        FrameLayout Content => content ??= new FrameLayout(this) { Id = Android.Resource.Id.Content };

        internal static void Start(Activity activity, Intent intent)
        {
            var previous = stack.LastOrDefault();
            activity.Intent = intent;
            stack.Add(activity);
            activity.Content.Attach();
            activity.OnCreate(null);
            activity.OnStart();
            if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) previous.Finish();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        [Obsolete]
        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            stack.Remove(this);
            if (content?.IsAttachedToWindow == true) content.Detach();
        }

        public void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public View FindViewById(int id) => Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            grantedPermissions.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        // This phone's user has never denied a permission, so no rationale is due.
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        /// <summary>The user allows every permission asked for; the answer comes back on the main thread.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            foreach (var p in permissions) grantedPermissions.Add(p);
            var results = permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray();
            var mainThread = SynchronizationContext.Current;
            if (mainThread != null) mainThread.Post(_ => OnRequestPermissionsResult(requestCode, permissions, results), null);
            else OnRequestPermissionsResult(requestCode, permissions, results);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name, Label, Icon, Theme;
        public bool Exported, MainLauncher, NoHistory;
        public Android.Content.PM.ScreenOrientation ScreenOrientation;
        public Android.Content.PM.ConfigChanges ConfigurationChanges;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported;
        public string Permission;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled, Exported;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [Flags] public enum PendingIntentFlags { Immutable = 0x4000000, UpdateCurrent = 0x8000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        /// <summary>
        /// The request code and flags are ignored, and each call returns a new PendingIntent
        /// wrapping the given intent. Android instead matches an existing PendingIntent by request
        /// code and intent, and applies flags such as UpdateCurrent to it.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public enum NotificationImportance { Low = 2, Default = 3, High = 4 }
    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId, Title, Text;
        public int SmallIcon;
        public Android.Graphics.Bitmap LargeIcon;
        public PendingIntent ContentIntent;
        public bool AutoCancel;
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> shown = new Dictionary<int, Notification>();

        /// <summary>The notifications in the shade, by id.</summary>
        public IReadOnlyDictionary<int, Notification> Shown => shown;

        public void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        // A notification on a channel the app never created is dropped, as Android O does.
        public void Notify(int id, Notification notification)
        {
            if (channels.ContainsKey(notification.ChannelId)) shown[id] = notification;
        }

        public void Cancel(int id) => shown.Remove(id);
    }

    public enum DownloadStatus { Pending = 1, Running = 2, Successful = 8, Failed = 16 }
    public enum DownloadVisibility { Visible = 0, VisibleNotifyCompleted = 1, Hidden = 2 }
    [Flags] public enum DownloadNetwork { Mobile = 1, Wifi = 2 }

    /// <summary>Fetches each request over HTTP on a worker and broadcasts ActionDownloadComplete when it ends.</summary>
    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE", ExtraDownloadId = "extra_download_id",
            ColumnStatus = "status", ColumnLocalUri = "local_uri";

        static readonly HttpClient http = new HttpClient();
        long lastId;
        readonly Dictionary<long, Dictionary<string, object>> downloads = new Dictionary<long, Dictionary<string, object>>();

        /// <summary>
        /// Title, Description, NotificationVisibility and AllowedNetworkTypes are stored on the
        /// request but never read here. No download notification is shown and any network may be
        /// used, unlike Android's DownloadManager, which honours these settings.
        /// </summary>
        public long Enqueue(Request request)
        {
            long id = Interlocked.Increment(ref lastId);
            var row = new Dictionary<string, object> { [ColumnStatus] = (int)DownloadStatus.Pending, [ColumnLocalUri] = null };
            lock (downloads) downloads[id] = row;
            var mainThread = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                var status = DownloadStatus.Failed;
                try
                {
                    // Any failure, such as a missing destination, a non-success HTTP status or an
                    // exception, only leaves the row at Failed. The stub keeps no reason column as
                    // Android does, and it never sets the Running status.
                    Directory.CreateDirectory(Path.GetDirectoryName(request.Destination));
                    using (var response = await http.GetAsync(request.Uri.ToString(), HttpCompletionOption.ResponseHeadersRead))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            using (var file = File.Create(request.Destination)) await response.Content.CopyToAsync(file);
                            status = DownloadStatus.Successful;
                        }
                    }
                }
                catch (Exception) { }
                lock (downloads)
                {
                    row[ColumnStatus] = (int)status;
                    if (status == DownloadStatus.Successful) row[ColumnLocalUri] = new Uri(Path.GetFullPath(request.Destination)).AbsoluteUri;
                }
                Application.SendBroadcast(new Intent().SetAction(ActionDownloadComplete).PutExtra(ExtraDownloadId, id), mainThread);
            });
            return id;
        }

        public Android.Database.ICursor InvokeQuery(Query query)
        {
            lock (downloads)
                return new Android.Database.ListCursor(new[] { ColumnStatus, ColumnLocalUri },
                    downloads.Where(d => query.Ids.Contains(d.Key)).Select(d => new[] { d.Value[ColumnStatus], d.Value[ColumnLocalUri] }).ToList());
        }

        public class Request : Java.Lang.Object
        {
            internal Android.Net.Uri Uri;
            internal string Destination;
            public Request(Android.Net.Uri uri) { Uri = uri; }

            public string Title { get; private set; }
            public string Description { get; private set; }
            public DownloadVisibility NotificationVisibility { get; private set; }
            public DownloadNetwork AllowedNetworkTypes { get; private set; }

            /// <summary>Saves to the app's external files folder: &lt;files&gt;/&lt;dirType&gt;/&lt;subPath&gt;.</summary>
            public Request SetDestinationInExternalFilesDir(Context context, string dirType, string subPath)
            {
                // The context is not used, and the path is built under the Personal folder plus
                // "external". On Android the destination is the app's external files directory for
                // dirType, taken from the context.
                Destination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "external", dirType, subPath);
                return this;
            }

            public Request SetNotificationVisibility(DownloadVisibility visibility) { NotificationVisibility = visibility; return this; }
            public Request SetTitle(string title) { Title = title; return this; }
            public Request SetDescription(string description) { Description = description; return this; }
            public Request SetAllowedNetworkTypes(DownloadNetwork flags) { AllowedNetworkTypes = flags; return this; }
        }

        public class Query : Java.Lang.Object
        {
            internal long[] Ids = new long[0];
            public Query SetFilterById(params long[] ids) { Ids = ids; return this; }
        }
    }
}

namespace Android.App.Job
{
    public class JobScheduler : Java.Lang.Object
    {
        // The app schedules no jobs on this phone, so there is never one to cancel.
        public void Cancel(int jobId) { }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetInt(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }

    internal sealed class ListCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows;
        int position = -1;

        public ListCursor(string[] columns, List<object[]> rows) { this.columns = columns; this.rows = rows; }

        public bool MoveToFirst() { position = 0; return rows.Count > 0; }
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public int GetInt(int columnIndex) => Convert.ToInt32(rows[position][columnIndex]);
        public string GetString(int columnIndex) => rows[position][columnIndex] as string;
        public void Close() { }
    }
}
