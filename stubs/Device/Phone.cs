// The device stand-in: launches the app as the phone's launcher does (SplashActivity, which starts
// MainActivity), runs its UI thread, prints the screen as text after each action and takes typed
// touches, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DeviceStandIn
{
	public static class Phone
	{
		static string shown;
		static int heard;
		static Android.Content.ClipData copied;

		static Server.Host server;

		// Device [--data DIR] [--port N] [TOUCHES-FILE]: touches come from the file or standard input.
		public static int Main(string[] args)
		{
			string data = "data", script = null;
			int port = 5080;
			for (int i = 0; i < args.Length; i++)
				if (args[i] == "--data") data = args[++i];
				else if (args[i] == "--port") port = int.Parse(args[++i]);
				else script = args[i];
			var input = script == null ? Console.In : new StreamReader(script);
			Start(data, port);
			string line;
			while (!UiThread.QuitRequested && (line = ReadLine(input)) != null)
				Do(line);
			Stop();
			return 0;
		}

		// Reads a line while the UI thread runs, printing the screen when it changes by itself.
		static string ReadLine(TextReader input)
		{
			string line = null;
			var done = new ManualResetEventSlim();
			var reader = new Thread(() => { line = input.ReadLine(); done.Set(); }) { IsBackground = true };
			reader.Start();
			while (!done.IsSet && !UiThread.QuitRequested)
			{
				UiThread.Settle(300, 1000);
				Show(false);
			}
			return line;
		}

		// Makes the folder the phone's home (the app's files, SpecialFolder.Personal, go to its
		// Documents folder), starts the server beside
		// it, points the app at it (settings unset or set to an earlier start's server) and launches the app as the launcher does.
		public static void Start(string data, int port = 0)
		{
			data = Path.GetFullPath(data);
			Directory.CreateDirectory(Path.Combine(data, "Documents"));
			Environment.SetEnvironmentVariable("HOME", data);
			server = Server.Host.Start(port, Path.Combine(data, "server"));
			Web.ForwardPort = new Uri(server.BaseUrl).Port;
			var settings = Plugin.Settings.CrossSettings.Current;
			foreach (var kv in Server.Host.AppSettings(server.BaseUrl))
				if (settings.GetValueOrDefault(kv.Key, "http://127.0.0.1:").StartsWith("http://127.0.0.1:")) settings.AddOrUpdateValue(kv.Key, kv.Value);
			UiThread.Say("[server] " + server.BaseUrl + ", app data in " + data);
			UiThread.QuitRequested = false;
			UiThread.Attach();
			HttpWatch.Start();
			UiThread.Busy = () => Web.Loading + HttpWatch.InFlight;
			Hardware.Attach();
			UiThread.Run(() => Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(FalconAndroid.SplashActivity))));
			UiThread.Settle(300, 5000, false);
			Show(true);
			UiThread.Settle(500, 60000);
			// The loader works off the UI thread: like a person, wait until it gives way to the app.
			for (var until = DateTime.Now.AddSeconds(60); Application.Current?.MainPage is FalconUI.UI.AppLoaderPage && DateTime.Now < until;) UiThread.Settle(500, 1000);
			Show(false);
		}

		public static void Stop()
		{
			// The app's activities close, so its camera is released for the next start.
			UiThread.Run(() => { foreach (var a in Android.App.Activity.Stack.Reverse().ToList()) a.Finish(); });
			UiThread.Settle();
			UiThread.Detach();
			server?.Dispose();
			server = null;
		}

		static void Show(bool always)
		{
			// Sounds played since the last screen are heard first.
			var played = Android.Media.SoundPool.Played;
			for (; heard < played.Count; heard++) UiThread.Say("[sound] " + played[heard]);
			// So is what the app put on the clipboard.
			var clip = ((Android.Content.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService)).PrimaryClip;
			if (clip != copied && (copied = clip) != null) UiThread.Say("[clipboard] " + string.Join("\n", clip.GetItemAt(0).CoerceToText(null).TrimEnd().Split('\n').Select((l, i) => i == 0 || l.Trim().Length == 0 ? l.TrimEnd() : "  " + l.TrimEnd())));
			var text = Screen.Print();
			// Printing finds web views with pages to load: they load before the screen shows.
			if (Web.Loading > 0) { UiThread.Settle(); text = Screen.Print(); }
			if (!always && text == shown) return;
			shown = text;
			UiThread.Say(text);
			UiThread.Say("");
		}

		// Does one touch and prints the screen; a touch that finds nothing says so.
		public static void Do(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return;
			UiThread.Say("> " + line);
			var word = line.Split(' ')[0];
			var rest = line.Substring(word.Length).Trim();
			if (word == "quit") { UiThread.QuitRequested = true; return; }
			if (word == "wait")
			{
				if (!int.TryParse(rest, out int ms)) { UiThread.Say("wait takes milliseconds: " + rest); return; }
				UiThread.RunFor(ms);
				Show(true);
				return;
			}
			var error = Touch(word, rest);
			HeadlessPlatform.Update();
			if (error != null) { UiThread.Say(error); return; }
			UiThread.Settle();
			if (UiThread.QuitRequested) return;
			Show(true);
		}

		static Item Find(List<Item> items, string name, Func<Item, bool> can)
		{
			var usable = items.Where(can).OrderBy(i => i.Below).ToList();
			return usable.FirstOrDefault(i => i.Names.Any(n => string.Equals(n.Trim(), name, StringComparison.OrdinalIgnoreCase)))
				?? usable.FirstOrDefault(i => i.Names.Any(n => n.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0));
		}

		static string Touch(string word, string rest)
		{
			var items = Screen.Build();
			switch (word)
			{
				case "tap":
					var tap = Find(items, rest, i => i.Tap != null);
					if (tap == null) return "nothing to tap: " + rest;
					tap.Tap();
					return null;
				case "type":
					// The field is the longest start of the words that names a field; the rest is typed.
					var words = rest.Split(' ');
					for (int n = words.Length - 1; n >= 1; n--)
					{
						var field = Find(items, string.Join(" ", words.Take(n)), i => i.Type != null);
						if (field == null) continue;
						field.Type(string.Join(" ", words.Skip(n)));
						return null;
					}
					return "no field to type in: " + rest;
				case "swipe":
					var side = rest.Split(' ').Last();
					var name = rest.Substring(0, Math.Max(0, rest.Length - side.Length)).Trim();
					var row = side == "left" || side == "right" ? Find(items, name, i => i.Swipe != null) : null;
					if (row == null) return "nothing to swipe: " + rest;
					row.Swipe(side == "left");
					return null;
				case "back":
					var dialog = HeadlessPlatform.Dialogs.LastOrDefault();
					// The photo picker is a screen of its own over the app: back cancels it first.
					if (Xamarin.Essentials.MediaPicker.IsOpen) Xamarin.Essentials.MediaPicker.Choose(null);
					else if (dialog != null) dialog.Choose(dialog.Buttons.LastOrDefault());
					else Android.App.Activity.Stack.LastOrDefault()?.OnBackPressed();
					if (Android.App.Activity.Stack.Count == 0) { UiThread.Say("[launcher] the app closed"); UiThread.QuitRequested = true; }
					return null;
				case "server":
					// The server side moves on: publish puts out a newer catalog version (changed by the SQL given after it).
					if (rest.Split(' ')[0] != "publish") return "no such server action: " + rest;
					UiThread.Say("[server] published catalog version " + server.Publish(rest.Length > 8 ? rest.Substring(8) : null));
					return null;
				default:
					return Hardware.Do(word, rest);
			}
		}
	}
}
