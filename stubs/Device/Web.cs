// Part of the device stand-in: the phone's web view. It loads pages over HTTP, raises Navigating
// and Navigated for each URL, keeps the history that back and forward walk, shows the page's text,
// links, buttons and form fields, and runs the page's scripts with Jint.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Jint;
using Jint.Native;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DeviceStandIn
{
	static class Web
	{
		class Page { public string Url, Requested; public WebViewSource Source; public List<Item> Items = new List<Item>(); public List<string> History = new List<string>(); public int At = -1; }

		static readonly ConditionalWeakTable<WebView, Page> pages = new ConditionalWeakTable<WebView, Page>();
		static readonly CookieContainer cookies = new CookieContainer();
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = cookies });
		// The web view's cookies are kept in the phone's data folder, as its cookie store outlasts the app.
		static string CookieFile => System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME"), "webview-cookies");
		static bool cookiesRead;
		static WebView shown;
		// Pages being fetched; the device waits for them before it prints.
		public static int Loading;
		public static int ForwardPort;

		public static void Show(WebView view, List<Item> items, int depth)
		{
			shown = view;
			if (!pages.TryGetValue(view, out var page))
			{
				pages.Add(view, page = new Page());
				// Back and forward load the history's previous and next addresses.
				((IWebViewController)view).GoBackRequested += (s, e) => { if (page.At > 0) Navigate(view, page.History[page.At - 1], page.At - 1); };
				((IWebViewController)view).GoForwardRequested += (s, e) => { if (page.At < page.History.Count - 1) Navigate(view, page.History[page.At + 1], page.At + 1); };
			}
			var source = view.Source;
			string url = (source as UrlWebViewSource)?.Url;
			// A source the app sets (not one the view set as it navigated) is loaded.
			if (source != page.Source)
			{
				page.Source = source;
				if (source is HtmlWebViewSource html) { page.Requested = html.Html; Loaded(view, page, html.BaseUrl, html.Html); }
				else if (url != null) Navigate(view, url);
			}
			items.Add(new Item { Line = "Web " + page.Url, Depth = depth });
			// Copies: the screen may change what a line does (under a popup), not the page.
			foreach (var i in page.Items) items.Add(new Item { Line = i.Line, Depth = depth + 1, Names = i.Names, Tap = i.Tap, Type = i.Type });
		}

		public static string Go(string url)
		{
			if (shown == null || !shown.IsVisible) return "no web view on screen";
			Navigate(shown, url);
			return null;
		}

		// Loads the address; entry is its place in the history when back or forward goes there (-1: a new page).
		static void Navigate(WebView view, string url, int entry = -1)
		{
			var page = pages.GetOrCreateValue(view);
			if (page.Url != null && Uri.TryCreate(new Uri(page.Url), url, out var full)) url = full.AbsoluteUri;
			var how = entry < 0 ? WebNavigationEvent.NewPage : entry < page.At ? WebNavigationEvent.Back : WebNavigationEvent.Forward;
			var args = new WebNavigatingEventArgs(how, new UrlWebViewSource { Url = url }, url);
			((IWebViewController)view).SendNavigating(args);
			page.Requested = url;
			if (args.Cancel) return;
			if (!cookiesRead && (cookiesRead = true) && System.IO.File.Exists(CookieFile))
				foreach (var c in System.IO.File.ReadAllLines(CookieFile).Select(l => l.Split('\t'))) cookies.Add(new Cookie(c[2], c[3], c[1], c[0]));
			Interlocked.Increment(ref Loading);
			// The phone's web ports of 127.0.0.1 lead to the stand-in server (as adb reverse forwards them).
			var fetch = new Uri(url);
			if (fetch.Host == "127.0.0.1" && fetch.IsDefaultPort) fetch = new UriBuilder(fetch) { Scheme = "http", Port = ForwardPort }.Uri;
			http.GetStringAsync(fetch).ContinueWith(t => UiThread.Run(() =>
			{
				Interlocked.Decrement(ref Loading);
				page.Url = url;
				System.IO.File.WriteAllLines(CookieFile, cookies.GetAllCookies().Select(c => c.Domain + "\t" + c.Path + "\t" + c.Name + "\t" + c.Value));
				((IElementController)view).SetValueFromRenderer(WebView.SourceProperty, page.Source = new UrlWebViewSource { Url = url });
				if (entry < 0) { page.History.RemoveRange(page.At + 1, page.History.Count - page.At - 1); page.History.Add(url); entry = page.At + 1; }
				page.At = entry;
				((IWebViewController)view).CanGoBack = page.At > 0;
				((IWebViewController)view).CanGoForward = page.At < page.History.Count - 1;
				Loaded(view, page, url, t.IsCompletedSuccessfully ? t.Result : "Web page not available");
				((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(how, new UrlWebViewSource { Url = url }, url, t.IsCompletedSuccessfully ? WebNavigationResult.Success : WebNavigationResult.Failure));
			}));
		}

		static readonly Regex token = new Regex(@"<!--.*?-->|<![^>]*>|<(/?)(\w+)([^>]*)>|([^<]+)", RegexOptions.Singleline);
		static readonly Regex scripts = new Regex(@"<script\b[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		static string Attr(string attrs, string name) => Regex.Match(attrs, name + "\\s*=\\s*\"([^\"]*)\"") is var m && m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;

		// The page's script engine: window is the global object, where the objects the app added are found by
		// their names; assigning window.location or location.href goes to that address.
		static Engine NewEngine(WebView view, string url)
		{
			var js = new Engine();
			js.Invoke(js.Evaluate(@"(function (g, go, url) {
				var loc = { toString: function () { return url; } };
				Object.defineProperty(loc, 'href', { get: function () { return url; }, set: function (to) { go(String(to)); } });
				Object.defineProperty(g, 'location', { get: function () { return loc; }, set: function (to) { go(String(to)); } });
				g.window = g;
			})"), js.Global, new Action<string>(to => UiThread.Run(() => Navigate(view, to))), url ?? "");
			var control = (Screen.Renderer(view) as ViewRenderer<WebView, Android.Webkit.WebView>)?.Control;
			foreach (var (name, methods) in control?.JavascriptInterfaces ?? Enumerable.Empty<(string, IEnumerable<string>)>())
			{
				var added = new JsObject(js);
				foreach (var method in methods) added.Set(method, JsValue.FromObject(js, new Action<string>(arg => control.CallJavascriptInterface(name, method, arg))));
				js.SetValue(name, added);
			}
			if (control != null) control.Engine = script => Run(js, script);
			return js;
		}

		// Runs a script in the page; its result as JSON text, "null" for undefined or an error (as the phone's web view answers).
		static string Run(Engine js, string script)
		{
			try
			{
				var json = new Jint.Native.Json.JsonSerializer(js).Serialize(js.Evaluate(script));
				return json.IsUndefined() ? "null" : json.ToString();
			}
			catch (Jint.Runtime.JavaScriptException e)
			{
				System.Diagnostics.Trace.WriteLine("[web console] " + e.Message);
				return "null";
			}
		}

		// The page as lines: text, [links] and [buttons] to tap, fields to type in; then its scripts run.
		static void Loaded(WebView view, Page page, string url, string html)
		{
			page.Items.Clear();
			var js = NewEngine(view, url);
			string line = "", linkText = "", skip = null, pressTag = null;
			Action press = null;
			Dictionary<string, string> form = null;
			string action = null;
			void Flush() { if (line.Trim().Length > 0) page.Items.Add(new Item { Line = line.Trim(), Names = { line.Trim() } }); line = ""; }
			foreach (Match m in token.Matches(html))
			{
				if (m.Groups[4].Success) { var text = Regex.Replace(WebUtility.HtmlDecode(m.Groups[4].Value), @"\s+", " "); if (skip != null) continue; if (press != null) linkText += text; else line += text; continue; }
				string tag = m.Groups[2].Value.ToLowerInvariant(), attrs = m.Groups[3].Value;
				if (tag.Length == 0) continue;
				bool close = m.Groups[1].Length > 0;
				if (tag == "script" || tag == "style" || tag == "title") { skip = close ? null : tag; continue; }
				// A link, or an element with an onclick, is a button: a tap follows the link or runs the script.
				string href = tag == "a" ? Attr(attrs, "href") : null, onclick = Attr(attrs, "onclick");
				if (!close && (href != null || onclick != null)) { Flush(); press = onclick != null ? () => Run(js, onclick) : () => Navigate(view, href); pressTag = tag; linkText = ""; }
				else if (close && tag == pressTag && press != null) { page.Items.Add(new Item { Line = "[" + linkText.Trim() + "]", Names = { linkText.Trim() }, Tap = press }); press = null; }
				else if (tag == "form" && !close) { Flush(); form = new Dictionary<string, string>(); action = Attr(attrs, "action") ?? url; }
				else if ((tag == "input" || tag == "textarea") && !close && form != null)
				{
					string name = Attr(attrs, "name"), label = line.Trim();
					var fields = form;
					fields[name] = Attr(attrs, "value") ?? "";
					if (Attr(attrs, "type") == "hidden") continue;
					Flush();
					var item = new Item { Depth = 0, Names = { name, label } };
					item.Line = (label.Length > 0 ? label : name) + ": _";
					item.Type = t => { fields[name] = t; item.Line = (label.Length > 0 ? label : name) + ": " + (Attr(attrs, "type") == "password" ? new string('*', t.Length) : t) + "_"; };
					page.Items.Add(item);
				}
				else if (tag == "button" && !close && form != null) { Flush(); var fields = form; var to = action; skip = "button"; page.Items.Add(new Item { Line = "[" + ButtonText(html, m.Index + m.Length) + "]", Names = { ButtonText(html, m.Index + m.Length) }, Tap = () => Navigate(view, to + "?" + string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value)))) }); }
				else if (tag == "button" && close) skip = null;
				else if (tag == "form" && close) form = null;
				else if (tag == "p" || tag == "br" || tag == "div" || tag == "li" || tag == "tr" || tag[0] == 'h' && tag.Length == 2) Flush();
			}
			Flush();
			foreach (Match script in scripts.Matches(html)) Run(js, script.Groups[1].Value);
		}

		static string ButtonText(string html, int from) => WebUtility.HtmlDecode(html.Substring(from, Math.Max(0, html.IndexOf("</button>", from, StringComparison.OrdinalIgnoreCase) - from))).Trim();
	}
}
