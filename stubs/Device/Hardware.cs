// Part of the device stand-in: the phone's hardware and other apps (camera frames, the photo
// picker, the browser and share sheet, another app copying text) and the native views of the app's renderers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidSwipeLayout;
using Xamarin.Forms.Platform.Android;

namespace DeviceStandIn
{
	static class Hardware
	{
		static string picture;
		static byte[] frame;
		static bool attached;

		public static void Attach()
		{
			if (attached) return;
			attached = true;
			Android.Content.Context.OtherAppStarted += intent =>
			{
				UiThread.Say("[other app] " + (intent.Action == Android.Content.Intent.ActionView ? "browser opened " + intent.Data : intent.Action + " " + intent.Extras?.GetString(Android.Content.Intent.ExtraTitle)));
				// What is shared (through the chooser): its text, or the file it names.
				var values = typeof(Android.OS.Bundle).GetField("Values", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var target = intent.Extras is Android.OS.Bundle b && values.GetValue(b) is Dictionary<string, object> v && v.TryGetValue(Android.Content.Intent.ExtraIntent, out var t) ? (Android.Content.Intent)t : intent;
				var file = target.Extras?.GetString(Android.Content.Intent.ExtraStream);
				var shared = file != null ? new Uri(file).LocalPath : null;
				foreach (var line in (shared != null && File.Exists(shared) ? "file " + shared + "\n" + File.ReadAllText(shared) : target.Extras?.GetString(Android.Content.Intent.ExtraText) ?? "").Split('\n'))
					if (line.Trim().Length > 0) UiThread.Say("  " + line.TrimEnd());
			};
			HeadlessPlatform.Popups = () => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
			Screen.Native = Native;
			Feed();
		}

		// The camera sees the picture last shown (a grey field before any) ten times a second.
		static void Feed()
		{
			UiThread.After(TimeSpan.FromMilliseconds(100), Feed);
			var camera = Android.Hardware.Camera.Current;
			if (camera == null) return;
			var size = camera.GetParameters().PreviewSize;
			if (frame == null || frame.Length != size.Width * size.Height * 3 / 2)
			{
				frame = picture != null ? FalconEye.SamplePictures.ToNv21(picture, size.Width, size.Height) : new byte[size.Width * size.Height * 3 / 2];
				if (picture == null) Array.Fill(frame, (byte)128);
			}
			camera.PushFrame(frame);
		}

		// A picture by path, or by name among the sample cards (stubs/FalconEye/cards).
		static string Find(string name)
		{
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					foreach (var p in new[] { name, name + ".pgm", Path.Combine("stubs", "FalconEye", "cards", name), Path.Combine("stubs", "FalconEye", "cards", name + ".pgm") })
						if (File.Exists(Path.Combine(dir.FullName, p))) return Path.Combine(dir.FullName, p);
			return null;
		}

		public static string Do(string word, string rest)
		{
			switch (word)
			{
				case "camera":
					var found = Find(rest);
					if (found == null) return "no picture " + rest;
					picture = found;
					frame = null;
					return null;
				case "paste":
					// Another app pastes what the phone's clipboard holds.
					var clip = ((Android.Content.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService)).PrimaryClip;
					UiThread.Say("[clipboard] " + (clip == null ? "(empty)" : clip.GetItemAt(0).CoerceToText(null)));
					return null;
				case "pick":
					if (!Xamarin.Essentials.MediaPicker.IsOpen) return "no photo picker is open";
					if (rest.Length > 0 && !File.Exists(rest)) return "no file " + rest;
					Xamarin.Essentials.MediaPicker.Choose(rest.Length > 0 ? rest : null);
					return null;
				case "go":
					return Web.Go(rest);
				case "home":
					Screen.Home = true;
					return null;
				case "push":
					Push(rest);
					return null;
				case "copy":
					// Another app copies text (\n stands for a new line) to the phone's clipboard.
					((Android.Content.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService)).PrimaryClip = Android.Content.ClipData.NewPlainText("copied", rest.Replace("\\n", "\n"));
					return null;
				default:
					return "no such touch: " + word;
			}
		}

		// Google Play services: a message reaches the app's messaging service while the app is in front; otherwise
		// Firebase puts it in the shade itself, opening the launcher activity with the message's id in its extras.
		// The title is the first word, or the words in quotes.
		static void Push(string rest)
		{
			var title = rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0 ? rest.Substring(1, rest.IndexOf('"', 1) - 1) : rest.Split(' ')[0];
			var body = rest.Substring(Math.Min(rest.Length, title.Length + (rest.StartsWith("\"") ? 2 : 0))).Trim();
			var app = typeof(FalconAndroid.SplashActivity).Assembly.GetTypes();
			if (!Screen.Home)
			{
				var service = app.First(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(Android.App.IntentFilterAttribute), false).Cast<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
				((Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(service)).OnMessageReceived(new Firebase.Messaging.RemoteMessage("device", new Firebase.Messaging.RemoteMessage.Notification(title, body)));
				return;
			}
			var launcher = app.First(t => (t.GetCustomAttributes(typeof(Android.App.ActivityAttribute), false).FirstOrDefault() as Android.App.ActivityAttribute)?.MainLauncher == true);
			var context = Android.App.Application.Context;
			var intent = new Android.Content.Intent(context, launcher).PutExtra("google.message_id", "0:" + DateTime.Now.Ticks).PutExtra("from", "device").AddFlags(Android.Content.ActivityFlags.NewTask);
			var shade = (Android.App.NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);
			shade.CreateNotificationChannel(new Android.App.NotificationChannel("fcm_fallback_notification_channel", "Miscellaneous", Android.App.NotificationImportance.Default));
			shade.Notify(shade.Shown.Count + 1, new Android.App.Notification { ChannelId = "fcm_fallback_notification_channel", Title = title, Text = body, AutoCancel = true,
				ContentIntent = Android.App.PendingIntent.GetActivity(context, 0, intent, Android.App.PendingIntentFlags.Immutable) });
		}

		// The renderer's native views: text, clickable views, and the rows of native lists.
		static void Native(List<Item> items, object renderer, int depth, Action tap)
		{
			if (renderer is IVisualElementRenderer r) View(items, r.View, depth, tap);
		}

		static void View(List<Item> items, View view, int depth, Action click, bool icons = false)
		{
			if (view == null || view.Visibility != ViewStates.Visible) return;
			Action own = () => { if (!view.PerformClick()) click?.Invoke(); };
			switch (view)
			{
				case TextView t:
					var text = Screen.Plain(t.Text);
					// An icon among a row's swipe buttons shows as the name of its view id.
					if (text.Length == 0 && icons && !string.IsNullOrEmpty(t.Text)) text = typeof(FalconAndroid.Resource.Id).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == t.Id)?.Name ?? "";
					if (text.Length > 0) items.Add(new Item { Line = (t is EditText ? "Field: " : "") + text, Depth = depth, Names = { text }, Tap = own });
					return;
				case ListView list:
					for (int i = 0; i < list.ChildCount; i++)
					{
						var row = list.GetChildAt(i);
						int position = i;
						var inner = new List<Item>();
						View(inner, row, 0, () => list.PerformItemClick(row, position, position));
						var swipe = Swipe(row);
						var item = new Item { Line = "- " + string.Join(" | ", inner.Where(x => !string.IsNullOrEmpty(x.Line)).Select(x => x.Line)), Depth = depth, Tap = () => { if (!row.PerformClick()) list.PerformItemClick(row, position, position); } };
						item.Names.AddRange(inner.Where(x => x.Line == null || !x.Line.StartsWith("<")).SelectMany(x => x.Names));
						if (swipe != null) item.Swipe = left => { if (!swipe.Open(left ? SwipeLayout.DragEdge.Right : SwipeLayout.DragEdge.Left)) UiThread.Say("nothing under that side"); };
						items.Add(item);
						foreach (var x in inner) { x.Line = null; items.Add(x); }
					}
					return;
				case SwipeLayout s:
					View(items, s.SurfaceView, depth, click);
					if (s.OpenView != null) { int before = items.Count; View(items, s.OpenView, depth + 1, null, true); for (int i = before; i < items.Count; i++) if (items[i].Line != null) items[i].Line = "<" + items[i].Line + ">"; }
					return;
				case ViewGroup g:
					for (int i = 0; i < g.ChildCount; i++) View(items, g.GetChildAt(i), depth, () => { if (!g.PerformClick()) click?.Invoke(); }, icons);
					return;
			}
		}

		static SwipeLayout Swipe(View view)
		{
			if (view is SwipeLayout s) return s;
			if (view is ViewGroup g) for (int i = 0; i < g.ChildCount; i++) if (Swipe(g.GetChildAt(i)) is SwipeLayout found) return found;
			return null;
		}
	}
}
