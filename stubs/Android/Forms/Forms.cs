// Stand-in for Xamarin.Forms.Platform.Android's Forms: Init puts a headless platform in place
// (main thread, timers, named sizes, the app's isolated storage, screen, system styles, a ticker
// that finishes animations at once).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static Context Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;
			IsInitialized = true;
			Device.PlatformServices = new HeadlessPlatformServices();
			Device.Info = new HeadlessDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Ticker.SetDefault(new HeadlessTicker());
			DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
			Registrar.RegisterAll(typeof(Forms).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(HandlerAttribute))).ToArray());
			// The app's [Dependency] services, also when DependencyService was asked before this.
			var register = typeof(DependencyService).GetMethods().First(m => m.Name == "Register" && m.GetGenericArguments().Length == 1);
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
				foreach (var d in a.GetCustomAttributesData().Where(d => d.AttributeType == typeof(DependencyAttribute)))
					register.MakeGenericMethod((Type)d.ConstructorArguments[0].Value).Invoke(null, null);
			HeadlessPlatform.Init();
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	class HeadlessPlatformServices : IPlatformServices
	{
		static readonly HttpClient http = new HttpClient();

		public bool IsInvokeRequired => !UiThread.IsUiThread;
		/// <summary>
		/// The theme is always Light here; Xamarin.Forms on Android follows the phone's night mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public string RuntimePlatform => Device.Android;

		public void BeginInvokeOnMainThread(Action action) => UiThread.Run(action);
		public Ticker CreateTicker() => new HeadlessTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
		/// <summary>
		/// Every name gives Color.Default here; Android's platform services look up Android's named
		/// system colors.
		/// </summary>
		public Color GetNamedColor(string name) => Color.Default;
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
		public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessStorage();
		/// <summary>
		/// Only a line is written through UiThread.Say; no browser or other activity is started.
		/// </summary>
		public void OpenUriAction(Uri uri) => UiThread.Say("[browser] opened " + uri);
		public void QuitApplication() => UiThread.QuitRequested = true;

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			void Tick() { if (callback()) UiThread.After(interval, Tick); }
			UiThread.After(interval, Tick);
		}

		// The sizes of Android's text appearances, in scaled pixels.
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: case NamedSize.Subtitle: return 16;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Caption: return 12;
				default: return 14;
			}
		}

		// Text is measured at half its font size a character; other views take what they are offered.
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
			if (text == null)
				return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 40 : widthConstraint, double.IsInfinity(heightConstraint) ? 40 : heightConstraint));
			double font = (view as IFontElement)?.FontSize > 0 ? ((IFontElement)view).FontSize : 14;
			// For example, 20 characters at font size 14 measure 140 wide; with a width constraint
			// of 100 they wrap to 2 lines, so the request is 100 by 36.4.
			double width = text.Length * font / 2, lines = Math.Max(1, Math.Ceiling(width / Math.Max(1, widthConstraint)));
			return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * font * 1.3));
		}
	}

	// A 1080x1920 phone screen at density 2.625.
	class HeadlessDeviceInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(1080, 1920);
		/// <summary>
		/// The screen is fixed at about 411 by 731 units, which is 1080 and 1920 divided by 2.625,
		/// whatever screen the host has.
		/// </summary>
		public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
		public override double ScalingFactor => 2.625;
	}

	// With animations off system-wide, every animation finishes at once.
	class HeadlessTicker : Ticker
	{
		bool on;
		public override bool SystemEnabled => false;
		protected override void EnableTimer() { on = true; UiThread.After(TimeSpan.FromMilliseconds(16), () => { if (on) SendFinish(); }); }
		protected override void DisableTimer() => on = false;
	}

	class HeadlessSystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var dictionary = new ResourceDictionary();
			void Add(string key, double size) => dictionary[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
			Add(Device.Styles.TitleStyleKey, 24);
			Add(Device.Styles.SubtitleStyleKey, 16);
			Add(Device.Styles.BodyStyleKey, 14);
			Add(Device.Styles.ListItemTextStyleKey, 16);
			Add(Device.Styles.ListItemDetailTextStyleKey, 14);
			Add(Device.Styles.CaptionStyleKey, 12);
			return dictionary;
		}
	}

	// The app's isolated storage: its data folder (SpecialFolder.Personal).
	class HeadlessStorage : IIsolatedStorageFile
	{
		static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path);
		public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
	}
}
