// Stands in for the phone (Mono.Android): SoundPool (records what it plays), the camera (frames pushed in by
// the device as NV21) and the web view's Java side.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Media
{
    public enum Stream { Music = 3 }
    public enum AudioContentType { Music = 2 }
    public enum AudioUsageKind { Media = 1 }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes a = new AudioAttributes();
            public Builder SetContentType(AudioContentType contentType) { a.ContentType = contentType; return this; }
            public Builder SetUsage(AudioUsageKind usage) { a.Usage = usage; return this; }
            public AudioAttributes Build() => a;
        }
    }

    public class SoundPool : Java.Lang.Object
    {
        static readonly List<string> played = new List<string>();
        readonly List<string> sounds = new List<string>();

        public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }

        /// <summary>The raw sounds played so far by every pool, by resource name, oldest first.</summary>
        public static IReadOnlyList<string> Played { get { lock (played) return played.ToList(); } }

        /// <summary>Loads a raw resource; the sound id is 1 and up. Throws when the app has no such resource.</summary>
        public int Load(Context context, int resId, int priority)
        {
            Android.Content.Res.Resources.FileOf("raw", resId);
            lock (sounds) { sounds.Add(Android.Runtime.ResourceIdManager.NameOf("raw", resId)); return sounds.Count; }
        }

        /// <summary>Returns the stream id, or 0 when the sound was never loaded.</summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            string name;
            lock (sounds) { if (soundID < 1 || soundID > sounds.Count) return 0; name = sounds[soundID - 1]; }
            lock (played) { played.Add(name); return played.Count; }
        }

        public class Builder : Java.Lang.Object
        {
            int maxStreams = 1;
            public Builder SetMaxStreams(int maxStreams) { this.maxStreams = maxStreams; return this; }
            public Builder SetAudioAttributes(AudioAttributes attributes) => this;
            public SoundPool Build() => new SoundPool(maxStreams, Stream.Music, 0);
        }
    }
}

namespace Android.Hardware
{
    /// <summary>The phone's camera. The device pushes frames in with PushFrame; each one fills a queued callback
    /// buffer and goes to the preview callback, which hands the buffer back.</summary>
    public class Camera : Java.Lang.Object
    {
        readonly Parameters parameters = new Parameters();
        internal readonly Queue<IntPtr> Buffers = new Queue<IntPtr>();
        internal readonly Dictionary<IntPtr, int> BufferSizes = new Dictionary<IntPtr, int>();
        internal ApxLabs.FastAndroidCamera.INonMarshalingPreviewCallback Callback;
        bool previewing;

        /// <summary>The camera that is open, or null.</summary>
        public static Camera Current { get; private set; }
        public int DisplayOrientation { get; private set; }

        public static Camera Open(int cameraId)
        {
            if (cameraId != 0 && cameraId != 1) throw new ArgumentException("No camera " + cameraId);
            if (Current != null) throw new InvalidOperationException("Fail to connect to camera service");
            return Current = new Camera();
        }

        public Parameters GetParameters() => parameters;
        public void SetParameters(Parameters p) { }
        public void SetDisplayOrientation(int degrees) => DisplayOrientation = degrees;
        public void SetPreviewDisplay(ISurfaceHolder holder) { }
        public void StartPreview() => previewing = true;
        public void StopPreview() => previewing = false;
        public void CancelAutoFocus() { }
        public void SetPreviewCallback(Java.Lang.Object cb) => Callback = null;

        public void Release()
        {
            previewing = false;
            Callback = null;
            foreach (var b in BufferSizes.Keys) Marshal.FreeHGlobal(b);
            BufferSizes.Clear();
            Buffers.Clear();
            if (Current == this) Current = null;
        }

        /// <summary>Delivers one NV21 frame of the preview size; false when no preview runs or no buffer is free.</summary>
        public bool PushFrame(byte[] nv21)
        {
            if (!previewing || Callback == null || Buffers.Count == 0) return false;
            var buffer = Buffers.Dequeue();
            Marshal.Copy(nv21, 0, buffer, Math.Min(nv21.Length, BufferSizes[buffer]));
            Callback.OnPreviewFrame(buffer, this);
            return true;
        }

        public class Size : Java.Lang.Object
        {
            public Size(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
        }

        public class Parameters : Java.Lang.Object
        {
            public const string FocusModeContinuousPicture = "continuous-picture", FocusModeContinuousVideo = "continuous-video",
                FocusModeAuto = "auto", FocusModeFixed = "fixed", FlashModeTorch = "torch", FlashModeOff = "off";

            public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(1280, 720), new Size(640, 480), new Size(320, 240) };
            public IList<string> SupportedFocusModes { get; } = new List<string> { FocusModeAuto, FocusModeContinuousPicture };
            public IList<string> SupportedFlashModes { get; } = new List<string> { FlashModeOff, FlashModeTorch };
            public ImageFormatType PreviewFormat { get; set; } = ImageFormatType.Nv21;
            public Size PreviewSize { get; private set; } = new Size(640, 480);
            public string FocusMode { get; set; } = FocusModeAuto;
            public string FlashMode { get; set; } = FlashModeOff;
            public void SetPreviewSize(int width, int height) => PreviewSize = new Size(width, height);
        }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 13) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0 Mobile Safari/537.36";
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool UseWideViewPort { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool SupportMultipleWindows { get; private set; }
        public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
    }

    public class WebView : View
    {
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => interfaces[interfaceName] = obj;

        /// <summary>The script engine of the page shown, set by the device as a page loads: runs a script and gives its
        /// result as JSON text.</summary>
        public Func<string, string> Engine;

        // The script runs in the page's engine; before a page has loaded, it evaluates to null.
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            var result = Engine?.Invoke(script);
            resultCallback?.OnReceiveValue(result == null ? null : (Java.Lang.Object)result);
        }

        // The [JavascriptInterface] methods of an added object, by their exported names.
        static IEnumerable<(string Name, MethodInfo Method)> Exported(Java.Lang.Object obj) => obj.GetType().GetMethods()
            .Where(x => x.GetCustomAttribute<JavascriptInterfaceAttribute>() != null)
            .Select(x => (x.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? x.Name, x));

        /// <summary>What a page can reach: each added object's name with its methods' names; nothing while JavaScript is off.</summary>
        public IEnumerable<(string Name, IEnumerable<string> Methods)> JavascriptInterfaces =>
            Settings.JavaScriptEnabled ? interfaces.Select(i => (i.Key, Exported(i.Value).Select(m => m.Name))) : Enumerable.Empty<(string, IEnumerable<string>)>();

        /// <summary>A page's call name.method('arg'): runs the [JavascriptInterface, Export(method)] method of the object
        /// added under that name; false when there is none or JavaScript is off.</summary>
        public bool CallJavascriptInterface(string name, string method, string arg)
        {
            if (!Settings.JavaScriptEnabled || !interfaces.TryGetValue(name, out var obj)) return false;
            var m = Exported(obj).FirstOrDefault(x => x.Name == method).Method;
            if (m == null) return false;
            m.Invoke(obj, new object[] { arg });
            return true;
        }
    }
}
