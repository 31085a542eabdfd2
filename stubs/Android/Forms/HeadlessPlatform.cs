// Stand-in for Xamarin.Forms.Platform.Android's Platform: tells pages when they appear and
// disappear, keeps the alerts, action sheets and prompts that pages display, and takes back presses.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public sealed class Dialog
	{
		public string Title, Message, Input;
		public string[] Buttons;
		public Action<string> Choose;
	}

	public static class HeadlessPlatform
	{
		public static readonly List<Dialog> Dialogs = new List<Dialog>();
		// The popups shown over the pages (set by the popup library).
		public static Func<IEnumerable<Page>> Popups = () => Enumerable.Empty<Page>();
		// The activity's view that holds the native views of the renderers on screen.
		public static global::Android.Views.ViewGroup Root;
		static List<Page> shown = new List<Page>();
		static bool started;

		internal static void Init()
		{
			if (started) return;
			started = true;
			UiThread.Ran += Update;
			MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HeadlessPlatform), Page.AlertSignalName, (page, a) =>
				Show(new Dialog { Title = a.Title, Message = a.Message, Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(), Choose = b => a.SetResult(b == a.Accept) }));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(HeadlessPlatform), Page.ActionSheetSignalName, (page, a) =>
				Show(new Dialog { Title = a.Title, Buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Append(a.Cancel).Where(b => b != null).ToArray(), Choose = a.SetResult }));
			MessagingCenter.Subscribe<Page, PromptArguments>(typeof(HeadlessPlatform), Page.PromptSignalName, (page, a) =>
			{
				var d = new Dialog { Title = a.Title, Message = a.Message, Input = a.InitialValue ?? "", Buttons = new[] { a.Accept, a.Cancel } };
				d.Choose = b => a.SetResult(b == a.Accept ? d.Input : null);
				Show(d);
			});
		}

		static void Show(Dialog dialog)
		{
			var choose = dialog.Choose;
			dialog.Choose = b => { Dialogs.Remove(dialog); choose(b); };
			Dialogs.Add(dialog);
		}

		// The pages on screen, bottom first: the top modal (or main page) with its current pages, then popups.
		public static List<Page> Visible()
		{
			var list = new List<Page>();
			var app = Application.Current;
			if (app?.MainPage == null) return list;
			var page = app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;
			while (page != null)
			{
				list.Add(page);
				page = page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (page as IPageContainer<Page>)?.CurrentPage;
			}
			list.AddRange(Popups());
			return list;
		}

		// Sends Disappearing to pages that left the screen and Appearing to pages that came on it.
		public static void Update()
		{
			var now = Visible();
			var gone = shown.Where(p => !now.Contains(p)).ToList();
			shown = now;
			foreach (var p in gone) p.SendDisappearing();
			foreach (var p in now) { p.IsPlatformEnabled = true; p.SendAppearing(); }
		}

		// What the back key does under the activity: a modal or page handles it, or it is not handled.
		public static bool SendBackButtonPressed()
		{
			var app = Application.Current;
			if (app?.MainPage == null) return false;
			var modal = app.NavigationProxy.ModalStack.LastOrDefault();
			if (modal == null) return app.MainPage.SendBackButtonPressed();
			if (!modal.SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
			return true;
		}
	}
}
