// Part of the device stand-in: what the phone's screen shows, as lines of text, and what each line
// does when touched.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace DeviceStandIn
{
	public class Item
	{
		public string Line;
		public int Depth;
		public List<string> Names = new List<string>();
		public bool Below;
		public Action Tap;
		public Action<string> Type;
		public Action<bool> Swipe;
	}

	public static class Screen
	{
		static readonly ConditionalWeakTable<VisualElement, object> renderers = new ConditionalWeakTable<VisualElement, object>();
		static readonly ConditionalWeakTable<ScrollView, object> scrolls = new ConditionalWeakTable<ScrollView, object>();
		// Adds the native rows and text of a renderer's view (set by the device for the phone's views).
		// A touch on a native view that takes none goes to the Forms view's own tap (the last argument).
		public static Action<List<Item>, object, int, Action> Native = (items, renderer, depth, tap) => { };
		static List<Item> items;
		static HashSet<Android.Views.View> attached = new HashSet<Android.Views.View>(), seen = new HashSet<Android.Views.View>();
		static string lastLabel;
		// The phone shows its home screen (the app went to the background); a tapped notification brings the app back.
		public static bool Home;
		static readonly HashSet<Picker> focusable = new HashSet<Picker>();

		// The screen's lines; the native views of renderers that left the screen come off the window.
		public static List<Item> Build()
		{
			seen.Clear();
			Lines();
			foreach (var gone in attached.Where(v => !seen.Contains(v)).ToList()) { attached.Remove(gone); HeadlessPlatform.Root?.RemoveView(gone); }
			return items;
		}

		static List<Item> Lines()
		{
			items = new List<Item>();
			lastLabel = null;
			var shade = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
			foreach (var (id, n) in shade.Shown.Select(kv => (kv.Key, kv.Value)).ToList())
				Add("(notification) " + n.Title + ": " + n.Text, 0, n.Title).Tap = () => { if (n.AutoCancel) shade.Cancel(id); Home = false; Android.App.Application.Context.StartActivity(n.ContentIntent.Intent); };
			if (Home) { Add("== Home screen ==", 0); return items; }
			var dialog = HeadlessPlatform.Dialogs.LastOrDefault();
			if (dialog != null)
			{
				Add("<< " + dialog.Title + " >>", 0);
				if (!string.IsNullOrEmpty(dialog.Message)) Add(dialog.Message, 1);
				if (dialog.Input != null) Add("Input: " + dialog.Input + "_", 1).Type = t => dialog.Input = t;
				foreach (var b in dialog.Buttons) Add("[" + b + "]", 1, b).Tap = () => dialog.Choose(b);
				return items;
			}
			var pages = HeadlessPlatform.Visible();
			var popup = HeadlessPlatform.Popups().LastOrDefault() as Rg.Plugins.Popup.Pages.PopupPage;
			// A popup that lets touches through (a toast) covers nothing.
			var cover = HeadlessPlatform.Popups().LastOrDefault(p => !p.InputTransparent) as Rg.Plugins.Popup.Pages.PopupPage;
			foreach (var page in pages)
			{
				// What lies under the top popup: a touch there lands on its background, which may
				// close it and may let the touch through.
				if (page == cover)
					foreach (var below in items)
					{
						below.Below = true;
						var tap = below.Tap;
						if (tap != null && (cover.CloseWhenBackgroundIsClicked || cover.BackgroundInputTransparent))
							below.Tap = () => { if (cover.CloseWhenBackgroundIsClicked) Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(cover); if (cover.BackgroundInputTransparent) tap(); };
						else below.Tap = null;
						if (!cover.BackgroundInputTransparent) { below.Type = null; below.Swipe = null; }
					}
				if (page is TabbedPage tabs)
				{
					var line = Add("Tabs: " + string.Join("  ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)), 0);
					line.Tap = null;
					foreach (var child in tabs.Children) Add(null, 0, child.Title).Tap = () => tabs.CurrentPage = child;
				}
				else if (page is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1) Add("< back", 0);
				foreach (var t in page.ToolbarItems) Add("[" + t.Text + "]", 0, t.Text).Tap = ((IMenuItemController)t).Activate;
				if (page is ContentPage cp)
				{
					Add("== " + (string.IsNullOrEmpty(cp.Title) ? cp.GetType().Name : cp.Title) + (popup == cp ? " (popup)" : "") + " ==", 0);
					Walk(cp.Content, 1);
				}
			}
			return items;
		}

		public static string Print() => string.Join("\n", Build().Where(i => !string.IsNullOrWhiteSpace(i.Line)).Select(i => new string(' ', i.Depth * 2) + i.Line));

		// Icon font glyphs (private use characters) show as nothing.
		public static string Plain(string text) => new string((text ?? "").Where(c => c < '\uE000' || c > '\uF8FF').Select(c => c == '\n' ? ' ' : c).ToArray()).Trim();

		static Item Add(string line, int depth, params string[] names)
		{
			var item = new Item { Line = line, Depth = depth };
			item.Names.AddRange(names.Where(n => !string.IsNullOrEmpty(n)));
			if (line != null) item.Names.Add(line);
			items.Add(item);
			return item;
		}

		// The nearest tap gesture or touch-taking control (NControlView) on the element or its parents.
		static Action Tapper(Element e)
		{
			for (; e is View v; e = e.Parent)
			{
				var view = v;
				if (view is NControl.Abstractions.NControlView nc)
				{
					var at = new[] { new NGraphics.Point(nc.Width / 2, nc.Height / 2) };
					return () => { if (nc.TouchesBegan(at)) nc.TouchesEnded(at); };
				}
				foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>())
					return () => g.SendTapped(view);
			}
			return null;
		}

		static void Walk(Element e, int depth)
		{
			if (e == null || e is VisualElement ve && !ve.IsVisible) return;
			if (e is View view && Renderer(view) is IVisualElementRenderer renderer)
			{
				if (seen.Add(renderer.View) && attached.Add(renderer.View) && HeadlessPlatform.Root != null)
				{
					// On the window at the view's place (the whole screen before it has one), in pixels.
					HeadlessPlatform.Root.AddView(renderer.View);
					var b = view.Bounds.Width > 0 ? view.Bounds : new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
					double k = Device.Info.ScalingFactor;
					renderer.View.Layout((int)(b.X * k), (int)(b.Y * k), (int)(b.Right * k), (int)(b.Bottom * k));
				}
				// Text, fields and pickers print as the Forms views they are; the rest as native views.
				int before = items.Count;
				if (!(view is Label || view is InputView || view is Picker)) Native(items, renderer, depth, Tapper(view));
				if (items.Count > before) return;
			}
			if (e is ScrollView sv && !scrolls.TryGetValue(sv, out _))
			{
				// The phone's scroll view scrolls at once when asked and says it has finished.
				scrolls.Add(sv, null);
				var sc = (IScrollViewController)sv;
				sc.ScrollToRequested += (s, a) =>
				{
					var to = a.Mode == ScrollToMode.Element ? sc.GetScrollPositionForElement((VisualElement)a.Element, a.Position) : new Point(a.ScrollX, a.ScrollY);
					sc.SetScrolledPosition(to.X, to.Y);
					sc.SendScrollFinished();
				};
			}
			if (e is NControl.Abstractions.NControlView button && !string.IsNullOrEmpty(button.AutomationId))
			{
				// A button with text is also named by its AutomationId.
				int at = items.Count;
				foreach (var child in ((IElementController)e).LogicalChildren) Walk(child, depth + 1);
				if (items.Count > at) items[at].Names.Add(button.AutomationId);
				return;
			}
			switch (e)
			{
				case Label l:
					var text = Plain(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text);
					if (string.IsNullOrWhiteSpace(text))
					{
						// An icon that takes taps shows as the AutomationId of its nearest named view.
						var icon = string.IsNullOrEmpty(l.Text) ? null : Tapper(l);
						Element named = l;
						while (named != null && string.IsNullOrEmpty(named.AutomationId)) named = named.Parent;
						if (icon != null && named != null) Add("[" + named.AutomationId + "]", depth).Tap = icon;
						return;
					}
					Add(text, depth).Tap = Tapper(l);
					lastLabel = text;
					return;
				case Button b:
					Add("[" + b.Text + "]", depth, b.Text, b.AutomationId).Tap = () => { ((IButtonController)b).SendPressed(); ((IButtonController)b).SendReleased(); ((IButtonController)b).SendClicked(); };
					return;
				case ImageButton ib:
					Add("[" + (ib.AutomationId ?? "image") + "]", depth, ib.AutomationId).Tap = () => { ((IButtonController)ib).SendPressed(); ((IButtonController)ib).SendReleased(); ((IButtonController)ib).SendClicked(); };
					return;
				case SearchBar sb:
					Add("Search " + sb.Placeholder + ": " + sb.Text + "_", depth, sb.Placeholder, sb.AutomationId, lastLabel).Type = t => { sb.Text = t; ((ISearchBarController)sb).OnSearchButtonPressed(); };
					return;
				case Entry en:
					Add((en.Placeholder ?? lastLabel ?? "Entry") + ": " + (en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text) + "_", depth, en.Placeholder, en.AutomationId, lastLabel).Type = t => { ((IVisualElementController)en).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true); en.Text = t; en.SendCompleted(); };
					return;
				case Editor ed:
					Add((ed.Placeholder ?? lastLabel ?? "Editor") + ": " + ed.Text + "_", depth, ed.Placeholder, ed.AutomationId, lastLabel).Type = t => { ed.Text = t; ed.SendCompleted(); };
					return;
				case Picker p:
					var names = p.Items.ToList();
					var pi = Add((p.Title ?? lastLabel ?? "Picker") + ": " + (p.SelectedIndex >= 0 && p.SelectedIndex < names.Count ? names[p.SelectedIndex] : "") + " v", depth, p.Title, p.AutomationId, lastLabel);
					pi.Type = t => { int i = names.FindIndex(n => string.Equals(n, t, StringComparison.OrdinalIgnoreCase)); if (i < 0) UiThread.Say("no choice " + t); else p.SelectedIndex = i; };
					pi.Tap = () => Choose(p.Title, names, i => p.SelectedIndex = i);
					// The app's Focus() on a picker opens its choices, as the phone's picker dialog does.
					if (focusable.Add(p)) p.FocusChangeRequested += (s, a) => { if (a.Focus) { a.Result = true; Choose(p.Title, p.Items.ToList(), i => p.SelectedIndex = i); } };
					return;
				case DatePicker dp:
					Add((lastLabel ?? "Date") + ": " + dp.Date.ToString(dp.Format), depth, lastLabel, dp.AutomationId).Type = t => dp.Date = DateTime.Parse(t);
					return;
				case Switch sw:
					var si = Add("Switch " + (lastLabel ?? "") + ": " + (sw.IsToggled ? "on" : "off"), depth, lastLabel, sw.AutomationId);
					si.Tap = () => sw.IsToggled = !sw.IsToggled;
					return;
				case CheckBox cb:
					Add((cb.IsChecked ? "[x] " : "[ ] ") + lastLabel, depth, lastLabel, cb.AutomationId).Tap = () => cb.IsChecked = !cb.IsChecked;
					return;
				case Slider sl:
					Add("Slider " + lastLabel + ": " + sl.Value, depth, lastLabel, sl.AutomationId).Type = t => sl.Value = double.Parse(t);
					return;
				case Stepper st:
					Add("Stepper " + lastLabel + ": " + st.Value, depth, lastLabel, st.AutomationId).Type = t => st.Value = double.Parse(t);
					return;
				case ActivityIndicator ai:
					if (ai.IsRunning) Add("(working...)", depth);
					return;
				case ProgressBar pb:
					Add("Progress " + Math.Round(pb.Progress * 100) + "%", depth);
					return;
				case NControl.Abstractions.NControlView nc when nc.Content == null:
					// A drawn view shows the lines it drew last, counted by colour; one with no size yet covers the screen.
					if (nc.Width <= 0) nc.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
					var drawn = nc.Drawing?.Ops.Where(o => o.StartsWith("line ")).GroupBy(o => o.Split(' ')[2]).Select(g => g.Count() + " " + g.Key).ToList();
					if (drawn?.Count > 0) Add("(" + nc.GetType().Name + ": lines " + string.Join(", ", drawn) + ")", depth);
					return;
				case WebView wv:
					Web.Show(wv, items, depth);
					return;
				case ListView lv:
					Rows(lv, depth);
					return;
				case TableView tv:
					var model = ((ITableViewController)tv).Model;
					for (int sec = 0; sec < model.GetSectionCount(); sec++)
					{
						if (!string.IsNullOrEmpty(model.GetSectionTitle(sec))) Add("# " + model.GetSectionTitle(sec), depth);
						for (int r = 0; r < model.GetRowCount(sec); r++)
						{
							int ss = sec, rr = r;
							var cell = model.GetCell(sec, r);
							Row(cell, depth, () => model.RowSelected(ss, rr), cell.ContextActions);
						}
					}
					return;
				case ItemsView iv:
					Collection(iv, depth);
					return;
			}
			var children = ((IElementController)e).LogicalChildren;
			for (int c = 0; c < children.Count; c++)
			{
				int at = items.Count;
				Walk(children[c], depth + (e is Layout && !(e is StackLayout) && !(e is Grid) ? 1 : 0));
				// A grid's child that a later, opaque child covers lies below it: a touch by a name they share lands on top.
				if (e is Grid && children.Skip(c + 1).Any(top => Covers(top, children[c]))) foreach (var i in items.Skip(at)) i.Below = true;
			}
			if (e is View && !(e is Layout) && !(e is ContentView) && !(e is ScrollView) && ((IElementController)e).LogicalChildren.Count == 0 && !(e is Image) && !(e is BoxView))
				Add("(" + e.GetType().Name + (e is FFImageLoading.Forms.CachedImage image && image.Source != null ? ": " + Describe(image.Source) : "") + ")", depth, ((View)e).AutomationId).Tap = Tapper(e);
		}

		static bool Covers(Element top, Element under) => top is VisualElement v && v.IsVisible && v.BackgroundColor.A > 0
			&& Grid.GetRow(top) <= Grid.GetRow(under) && Grid.GetRow(top) + Grid.GetRowSpan(top) >= Grid.GetRow(under) + Grid.GetRowSpan(under)
			&& Grid.GetColumn(top) <= Grid.GetColumn(under) && Grid.GetColumn(top) + Grid.GetColumnSpan(top) >= Grid.GetColumn(under) + Grid.GetColumnSpan(under);

		// An image shows the source it is loading or has loaded (a fallback image shows its next source after an error).
		static string Describe(ImageSource source) => source is UriImageSource uri ? uri.Uri.ToString() : source is FileImageSource file ? file.File : source.GetType().Name;

		static void Choose(string title, List<string> names, Action<int> chosen)
		{
			// Cancel comes last, so back closes the choices without choosing, as on the phone.
			var dialog = new Dialog { Title = title, Buttons = names.Append("Cancel").ToArray() };
			dialog.Choose = b => { HeadlessPlatform.Dialogs.Remove(dialog); if (names.Contains(b)) chosen(names.IndexOf(b)); };
			HeadlessPlatform.Dialogs.Add(dialog);
		}

		// One line a row; the views of a row can be touched by their text too.
		static void Row(Element content, int depth, Action tap, IList<MenuItem> actions, string mark = "- ")
		{
			var saved = items;
			items = new List<Item>();
			if (content is TextCell tc) Add(tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " | " + tc.Detail), 0);
			else if (content is SwitchCell sc) { Add(sc.Text + ": " + (sc.On ? "on" : "off"), 0); tap = () => sc.On = !sc.On; }
			else if (content is EntryCell ec) Add(ec.Label + ": " + ec.Text + "_", 0, ec.Label, ec.Placeholder).Type = t => { ec.Text = t; ec.SendCompleted(); };
			else if (content is ViewCell vc) Walk(vc.View, 0);
			else Walk(content, 0);
			var inner = items;
			items = saved;
			var row = Add(mark + string.Join(" | ", inner.Where(i => !string.IsNullOrEmpty(i.Line)).Select(i => i.Line)), depth, inner.SelectMany(i => i.Names).ToArray());
			row.Tap = tap;
			if (actions?.Count > 0) row.Swipe = left => Choose("Actions", actions.Select(a => a.Text).ToList(), i => ((IMenuItemController)actions[i]).Activate());
			// The views in a row that take touches come first: a touch on them reaches them, not the row.
			foreach (var i in inner.Where(i => i.Tap != null || i.Type != null)) { i.Line = null; i.Depth = depth + 1; items.Insert(items.Count - 1, i); }
		}

		static void Rows(ListView lv, int depth)
		{
			Walk(((IListViewController)lv).HeaderElement, depth);
			var list = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
			if (lv.IsGroupingEnabled)
				for (int g = 0; g < list.Count; g++)
				{
					if (list[g] is TextCell || list[g] is ViewCell) Row(list[g], depth, null, null, "# ");
					else Add("# " + ((IListViewController)lv).GetDisplayTextFromGroup(list[g]), depth);
					var group = list.GetGroup(g);
					for (int i = 0; i < group.Count; i++)
					{
						int gi = g, ii = i;
						var cell = group[i];
						Row(cell, depth, () => lv.NotifyRowTapped(gi, ii, cell), cell.ContextActions);
					}
				}
			else
				for (int i = 0; i < list.Count; i++)
				{
					int ii = i;
					var cell = list[i];
					Row(cell, depth, () => lv.NotifyRowTapped(ii, cell), cell.ContextActions);
				}
			Walk(((IListViewController)lv).FooterElement, depth);
		}

		static void Collection(ItemsView iv, int depth)
		{
			if (iv.ItemsSource == null) return;
			foreach (var item in iv.ItemsSource)
			{
				var template = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
				var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
				view.BindingContext = item;
				view.Parent = iv;
				Row(view, depth, iv is SelectableItemsView sel ? () => sel.SelectedItem = item : (Action)null, null);
			}
		}

		// The renderer registered in the app for the view, created once and kept attached.
		public static object Renderer(View view)
		{
			if (renderers.TryGetValue(view, out var r)) return r;
			var type = Registrar.Registered.GetHandlerTypeForObject(view);
			if (type == null || type.Assembly == typeof(Forms).Assembly) r = null;
			else
			{
				r = Activator.CreateInstance(type, Forms.Context);
				type.GetMethod("SetElement", new[] { typeof(VisualElement) })?.Invoke(r, new object[] { view });
			}
			renderers.Add(view, r);
			return r;
		}
	}
}
