// Stands in for the phone (Mono.Android): Context, Intent, Bundle, clipboard, packages, resources, Uri, settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string JobSchedulerService = "jobscheduler", DownloadService = "download", ClipboardService = "clipboard",
            NotificationService = "notification", WindowService = "window";

        // One app runs on this phone: its services and activities are shared by every context.
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        /// <summary>Raised for an intent that names no activity of the app (a browser, a share chooser).</summary>
        public static event Action<Intent> OtherAppStarted;

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var s))
                {
                    s = name switch
                    {
                        JobSchedulerService => new Android.App.Job.JobScheduler(),
                        DownloadService => new DownloadManager(),
                        ClipboardService => new ClipboardManager(),
                        NotificationService => new NotificationManager(),
                        WindowService => new Android.Views.WindowManager(),
                        _ => null
                    };
                    services[name] = s;
                }
                return s;
            }
        }

        public Resources Resources => Resources.System;
        public AssetManager Assets { get; } = new AssetManager();
        public PackageManager PackageManager { get; } = new PackageManager();
        /// <summary>
        /// The package name is null here when no AndroidManifest.xml lies next to the app or it has
        /// no package attribute; on Android every context has a package name.
        /// </summary>
        public string PackageName => PackageManager.Manifest?.Root?.Attribute("package")?.Value;
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        /// <summary>The app's cache folder: "cache" in its data folder (SpecialFolder.Personal).</summary>
        public Java.IO.File CacheDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cache")).FullName);

        /// <summary>
        /// An intent that names no activity type raises OtherAppStarted instead of being resolved;
        /// on Android, an intent that nothing handles throws ActivityNotFoundException.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.ComponentType == null) { OtherAppStarted?.Invoke(intent); return; }
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            Activity.Start(activity, intent);
        }
    }

    public class ContentResolver : Java.Lang.Object { }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, BroughtToFront = 0x400000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND", ActionView = "android.intent.action.VIEW",
            ActionMain = "android.intent.action.MAIN", ActionChooser = "android.intent.action.CHOOSER",
            ExtraText = "android.intent.extra.TEXT", ExtraSubject = "android.intent.extra.SUBJECT", ExtraStream = "android.intent.extra.STREAM", ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE",
            CategoryAppBrowser = "android.intent.category.APP_BROWSER";

        internal Type ComponentType;
        Android.OS.Bundle extras;

        public Intent() { }
        public Intent(Context context, Type type) { ComponentType = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ICollection<string> Categories { get; } = new List<string>();
        public Intent Selector { get; private set; }
        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Android.OS.Bundle Extras => extras == null ? null : new Android.OS.Bundle(extras);

        Android.OS.Bundle Put() => extras ??= new Android.OS.Bundle();
        public Intent PutExtras(Android.OS.Bundle bundle) { Put().PutAll(bundle); return this; }
        public Intent PutExtra(string name, long value) { Put().PutLong(name, value); return this; }
        public Intent PutExtra(string name, string value) { Put().PutString(name, value); return this; }
        public Intent PutExtra(string name, Intent value) { Put().Values[name] = value; return this; }
        public long GetLongExtra(string name, long defaultValue) => extras != null && extras.Values.TryGetValue(name, out var v) && v is long l ? l : defaultValue;
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent().SetAction(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public static Intent MakeMainSelectorActivity(string selectorAction, string selectorCategory)
        {
            var selector = new Intent().SetAction(selectorAction);
            selector.Categories.Add(selectorCategory);
            return new Intent { Action = ActionMain, Selector = selector };
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        public PendingResult GoAsync() => new PendingResult();

        public class PendingResult : Java.Lang.Object
        {
            // Nothing waits on a broadcast here; finishing only ends it.
            public void Finish() { }
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> items = new List<Item>();
        public string Label { get; private set; }

        public static ClipData NewPlainText(string label, string text)
        {
            var clip = new ClipData { Label = label };
            clip.items.Add(new Item(text));
            return clip;
        }

        public Item GetItemAt(int index) => items[index];

        public class Item : Java.Lang.Object
        {
            readonly string text;
            public Item(string text) { this.text = text; }
            public string CoerceToText(Context context) => text ?? "";
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;
        public File(string path) { this.path = path; }
        public string AbsolutePath => Path.GetFullPath(path);
        public bool IsFile => System.IO.File.Exists(path);
        /// <summary>
        /// Only a regular file is deleted here, and a directory gives false; Java's File.delete
        /// also removes an empty directory.
        /// </summary>
        public bool Delete() { if (!IsFile) return false; System.IO.File.Delete(path); return true; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    [Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName, VersionName;
        public int VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        static XDocument manifest;
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>The installed app's AndroidManifest.xml (copied next to the app), or null.</summary>
        internal static XDocument Manifest
        {
            get
            {
                var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                return manifest ??= File.Exists(path) ? XDocument.Load(path) : null;
            }
        }

        /// <summary>
        /// Only the app's own package, read from its manifest, is found here, and flags are
        /// ignored; any other name throws NameNotFoundException. A manifest without versionCode
        /// gives 0.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var root = Manifest?.Root;
            if (root == null || (string)root.Attribute("package") != packageName) throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)root.Attribute(android + "versionName"),
                VersionCode = int.Parse((string)root.Attribute(android + "versionCode") ?? "0")
            };
        }

        public class NameNotFoundException : Exception { public NameNotFoundException(string name) : base(name) { } }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>
        /// defPackage is ignored here, so the lookup goes by type and name alone; Android searches
        /// the named package.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => Android.Runtime.ResourceIdManager.Lookup(defType, name);

        /// <summary>The file of a resource in the app's Resources folder, e.g. layout/UserListControl.xml.</summary>
        internal static string FileOf(string type, int id)
        {
            var name = Android.Runtime.ResourceIdManager.NameOf(type, id) ?? throw new NotFoundException($"Resource ID #0x{id:x}");
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", type);
            return (Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").FirstOrDefault() : null)
                ?? throw new NotFoundException($"Resource {type}/{name}");
        }

        public class Theme : Java.Lang.Object { }

        public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
    }

    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The path of an asset in the app's Assets folder; throws when the app has no such asset.</summary>
        internal string Open(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            return File.Exists(path) ? path : throw new FileNotFoundException("Asset not found: " + fileName, fileName);
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        // The stand-in phone's screen: 2 pixels per dp (xhdpi).
        public float Density = 2f;
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        /// <summary>
        /// Lines go to Trace rather than logcat, and the message's length in characters is
        /// returned; Android returns the number of bytes written.
        /// </summary>
        static int Write(string level, string tag, string msg) { global::System.Diagnostics.Trace.WriteLine($"{level}/{tag}: {msg}"); return msg.Length; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => text.IndexOf(':') is int i && i > 0 ? text.Substring(0, i) : null;
        /// <summary>
        /// Only an absolute URI has segments here, so a relative one such as "a/b" gives an empty
        /// list; Android's Uri gives a and b.
        /// </summary>
        public IList<string> PathSegments => global::System.Uri.TryCreate(text, UriKind.Absolute, out var u)
            ? u.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(global::System.Uri.UnescapeDataString).ToList() : new List<string>();
        public string LastPathSegment => PathSegments.LastOrDefault();
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
        // A document uri is content://authority/document/<id>.
        public static bool IsDocumentUri(Android.Content.Context context, Android.Net.Uri uri) =>
            uri.Scheme == "content" && uri.PathSegments.Count == 2 && uri.PathSegments[0] == "document";
    }

    public static class Settings
    {
        // The phone's settings table; animations run at normal speed as on a new phone.
        static readonly Dictionary<string, float> values = new Dictionary<string, float> { ["animator_duration_scale"] = 1f };

        /// <summary>
        /// Global and System read this one table here, while Android keeps them apart; a name
        /// missing from it throws SettingNotFoundException.
        /// </summary>
        static float Get(string name) => values.TryGetValue(name, out var v) ? v : throw new SettingNotFoundException(name);

        public static class Global
        {
            public const string AnimatorDurationScale = "animator_duration_scale";
            public static float GetFloat(Android.Content.ContentResolver cr, string name) => Get(name);
        }

        public static class System
        {
            public const string AnimatorDurationScale = "animator_duration_scale";
            public static float GetFloat(Android.Content.ContentResolver cr, string name) => Get(name);
        }

        public class SettingNotFoundException : Exception { public SettingNotFoundException(string name) : base(name) { } }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values;
        public Bundle() { Values = new Dictionary<string, object>(); }
        public Bundle(Bundle b) { Values = new Dictionary<string, object>(b.Values); }

        public void PutAll(Bundle b) { foreach (var kv in b.Values) Values[kv.Key] = kv.Value; }
        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutLong(string key, long value) => Values[key] = value;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
    }

    public enum BuildVersionCodes { JellyBeanMr1 = 17, Lollipop = 21, M = 23, N = 24, O = 26, Tiramisu = 33 }

    public static class Build
    {
        /// <summary>
        /// Manufacturer is the first word of the host's OS description, such as "Linux", not the
        /// device maker. Model and Hardware give the host's machine name and processor
        /// architecture.
        /// </summary>
        public static string Manufacturer => global::System.Runtime.InteropServices.RuntimeInformation.OSDescription.Split(' ')[0];
        public static string Model => Environment.MachineName;
        public static string Hardware => global::System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();

        public static class VERSION
        {
            // The stand-in phone runs Android 13.
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public static class StrictMode
    {
        public static VmPolicy CurrentVmPolicy { get; private set; }
        /// <summary>
        /// The policy is only stored and nothing is enforced; the builder offers no detect or
        /// penalty options.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) => CurrentVmPolicy = policy;

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}
