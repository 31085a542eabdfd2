// Stands in for the phone's Android libraries: AndroidX, Material's Snackbar, Firebase, AndroidSwipeLayout,
// ApxLabs.FastAndroidCamera, XLabs' device info, and the Android parts of FFImageLoading, NControl and Rg.Plugins.Popup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
    }
}

namespace AndroidX.Core.Widget
{
    /// <summary>Only its namespace is imported.</summary>
    internal static class TextViewCompat { }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Bitmap icon) { n.LargeIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Notification Build() => n;
        }
    }

    /// <summary>Runs enqueued work one intent at a time on a worker thread, in a new service instance.</summary>
    public abstract class JobIntentService : Service
    {
        static readonly object serial = new object();

        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work) => Task.Run(() =>
        {
            lock (serial) ((JobIntentService)Activator.CreateInstance(cls.Type)).OnHandleWork(work);
        });

        protected abstract void OnHandleWork(Intent work);
    }
}

namespace Android.App
{
    public abstract class Service : Context { }
}

namespace AndroidX.DocumentFile.Provider
{
    public class DocumentFile : Java.Lang.Object
    {
        /// <summary>The display name: the file name at the end of the document id.</summary>
        public string Name { get; private set; }
        public static DocumentFile FromSingleUri(Context context, Android.Net.Uri singleUri) =>
            new DocumentFile { Name = System.IO.Path.GetFileName(singleUri.LastPathSegment?.Split(':').Last()) };
    }
}

namespace AndroidX.VectorDrawable.Graphics.Drawable
{
    public class VectorDrawableCompat : Android.Graphics.Drawables.Drawable
    {
        /// <summary>Throws when the app has no such drawable.</summary>
        public static VectorDrawableCompat Create(Android.Content.Res.Resources res, int resId, Android.Content.Res.Resources.Theme theme)
        {
            Android.Content.Res.Resources.FileOf("drawable", resId);
            return new VectorDrawableCompat();
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;

        /// <summary>The snackbar on screen, or null.</summary>
        public static Snackbar Current { get; private set; }
        public string Text { get; private set; }
        public string ActionText { get; private set; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar { Text = text };
        public Snackbar SetAction(string text, Action<View> listener) { ActionText = text; return this; }
        public void Show() => Current = this;
    }
}

namespace Firebase.Analytics
{
    /// <summary>Events go to the phone's log (there is no analytics server here).</summary>
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static FirebaseAnalytics instance;
        public static FirebaseAnalytics GetInstance(Context context) => instance ??= new FirebaseAnalytics();

        public void LogEvent(string name, Bundle parameters) =>
            Android.Util.Log.Debug("FA", name + " " + string.Join(", ", parameters.Values.Select(kv => kv.Key + "=" + kv.Value)));
        public void SetUserProperty(string name, string value) => Android.Util.Log.Debug("FA", "user property " + name + "=" + value);

        public static class Event { public const string ScreenView = "screen_view"; }
        public static class Param { public const string ScreenName = "screen_name"; }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;
        public RemoteMessage(string from, Notification notification) { From = from; this.notification = notification; }
        public string From { get; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>This install's push token, made on first use.</summary>
        public string Token { get; } = Guid.NewGuid().ToString("N");
    }
}

namespace AndroidSwipeLayout
{
    /// <summary>A row whose last child is the surface; a drag edge's view shows when the row is opened to that
    /// edge (a swipe right opens DragEdge.Left).</summary>
    public class SwipeLayout : FrameLayout
    {
        readonly Dictionary<DragEdge, View> drags = new Dictionary<DragEdge, View>();

        public SwipeLayout(Context context) : base(context) { }

        public enum ShowMode { LayDown, PullOut }
        public enum DragEdge { Left, Top, Right, Bottom }

        public ShowMode CurrentShowMode { get; private set; } = ShowMode.PullOut;
        public DragEdge? OpenEdge { get; private set; }
        public View OpenView => OpenEdge is DragEdge e ? drags[e] : null;
        public View SurfaceView => GetChildAt(ChildCount - 1);

        internal event EventHandler Opened;

        public void SetShowMode(ShowMode mode) => CurrentShowMode = mode;
        public void AddDrag(DragEdge dragEdge, View child) => drags[dragEdge] = child;

        /// <summary>False when nothing is dragged in from that edge.</summary>
        public bool Open(DragEdge edge)
        {
            if (!drags.ContainsKey(edge)) return false;
            OpenEdge = edge;
            Opened?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void Close() => OpenEdge = null;
    }
}

namespace AndroidSwipeLayout.Util
{
    public static class Attributes
    {
        public enum Mode { Single, Multiple }
    }
}

namespace AndroidSwipeLayout.Adapters
{
    public abstract class BaseSwipeAdapter : BaseAdapter
    {
        readonly List<SwipeLayout> layouts = new List<SwipeLayout>();

        public Util.Attributes.Mode Mode { get; set; } = Util.Attributes.Mode.Single;

        public abstract View GenerateView(int position, ViewGroup parent);
        public abstract void FillValues(int position, View convertView);
        public abstract int GetSwipeLayoutResourceId(int position);

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = GenerateView(position, parent);
                if (view.FindViewById<SwipeLayout>(GetSwipeLayoutResourceId(position)) is SwipeLayout swipe)
                {
                    layouts.Add(swipe);
                    swipe.Opened += (s, e) => { if (Mode == Util.Attributes.Mode.Single) foreach (var l in layouts) if (l != s) l.Close(); };
                }
            }
            FillValues(position, view);
            return view;
        }

        public void CloseAllItems() { foreach (var l in layouts) l.Close(); }
    }
}

namespace ApxLabs.FastAndroidCamera
{
    /// <summary>A byte array in native memory that the camera fills; the camera owns it until released.</summary>
    public sealed unsafe class FastJavaByteArray : Java.Lang.Object
    {
        public FastJavaByteArray(int length) { Handle = Marshal.AllocHGlobal(length); Count = length; }
        public FastJavaByteArray(IntPtr handle, bool readOnly) { Handle = handle; Count = -1; }

        public IntPtr Handle { get; }
        public int Count { get; }
        public byte* Raw => (byte*)Handle;
    }

    public interface INonMarshalingPreviewCallback
    {
        void OnPreviewFrame(IntPtr data, Android.Hardware.Camera camera);
    }

    public static class CameraExtensions
    {
        public static void AddCallbackBuffer(this Android.Hardware.Camera camera, FastJavaByteArray callbackBuffer)
        {
            if (callbackBuffer.Count >= 0) camera.BufferSizes[callbackBuffer.Handle] = callbackBuffer.Count;
            camera.Buffers.Enqueue(callbackBuffer.Handle);
        }

        public static void SetNonMarshalingPreviewCallback(this Android.Hardware.Camera camera, INonMarshalingPreviewCallback callback) => camera.Callback = callback;
    }
}

namespace XLabs.Platform.Device
{
    public class AndroidDevice
    {
        public static AndroidDevice CurrentDevice { get; } = new AndroidDevice();
        public string Name => Build.Model;
        public string Manufacturer => Build.Manufacturer;
        public string HardwareVersion => Build.Hardware;
        public string FirmwareVersion => Build.VERSION.Release;
    }
}

namespace FFImageLoading.Config
{
    /// <summary>Only its namespace is imported.</summary>
    internal static class Configuration { }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        // CachedImage loads by itself (stubs/Libraries); no renderer needs registering.
        public static void Init(bool? enableFastRenderer) { }
    }
}

namespace FFImageLoading.Transformations
{
    /// <summary>Where an image came from (FFImageLoading.Work.ImageSource, here so that it does not clash with
    /// Xamarin.Forms.ImageSource in the shared code).</summary>
    public enum ImageSource { Url, Filepath, ApplicationBundle, CompiledResource, Stream, EmbeddedResource }

    public abstract class TransformationBase
    {
        public abstract string Key { get; }
        protected abstract Bitmap Transform(Bitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key);
    }
}

namespace NControl.Droid
{
    public static class NControlViewRenderer
    {
        // NControlView draws through its own stand-in (stubs/Libraries); no renderer needs registering.
        public static void Init() { }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // The popup stack lives in PopupNavigation (stubs/Libraries); there is nothing to set up on the phone.
        public static void Init(Context context) { }

        /// <summary>The top popup takes the back press and closes; with no popup, backPressedHandler runs.
        /// True when a popup took it.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
            if (stack.Count == 0)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(stack[stack.Count - 1]);
            return true;
        }
    }
}
