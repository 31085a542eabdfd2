// Part of the device stand-in: the phone's web view. It loads pages over HTTP, raises Navigating
// and Navigated for each URL, shows the page's text, links and form fields, and runs the page's
// JSBridge.jsMessageHandler('...') calls that have a literal argument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DeviceStandIn
{
	static class Web
	{
		class Page { public string Url, Requested; public WebViewSource Source; public List<Item> Items = new List<Item>(); }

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
			var page = pages.GetOrCreateValue(view);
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
			foreach (var i in page.Items) { i.Depth = depth + 1; items.Add(i); }
		}

		public static string Go(string url)
		{
			if (shown == null || !shown.IsVisible) return "no web view on screen";
			Navigate(shown, url);
			return null;
		}

		static void Navigate(WebView view, string url)
		{
			var page = pages.GetOrCreateValue(view);
			if (page.Url != null && Uri.TryCreate(new Uri(page.Url), url, out var full)) url = full.AbsoluteUri;
			var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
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
				Loaded(view, page, url, t.IsCompletedSuccessfully ? t.Result : "Web page not available");
				((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, t.IsCompletedSuccessfully ? WebNavigationResult.Success : WebNavigationResult.Failure));
			}));
		}

		static readonly Regex token = new Regex(@"<!--.*?-->|<![^>]*>|<(/?)(\w+)([^>]*)>|([^<]+)", RegexOptions.Singleline);
		static readonly Regex bridge = new Regex(@"JSBridge\.jsMessageHandler\('((?:[^'\\]|\\.)*)'\)");

		static string Attr(string attrs, string name) => Regex.Match(attrs, name + "\\s*=\\s*\"([^\"]*)\"") is var m && m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;

		// The page as lines: text, [links] and [buttons] to tap, fields to type in.
		static void Loaded(WebView view, Page page, string url, string html)
		{
			page.Items.Clear();
			string line = "", link = null, linkText = "", skip = null;
			Dictionary<string, string> form = null;
			string action = null;
			void Flush() { if (line.Trim().Length > 0) page.Items.Add(new Item { Line = line.Trim(), Names = { line.Trim() } }); line = ""; }
			foreach (Match m in token.Matches(html))
			{
				if (m.Groups[4].Success) { var text = Regex.Replace(WebUtility.HtmlDecode(m.Groups[4].Value), @"\s+", " "); if (skip != null) continue; if (link != null) linkText += text; else line += text; continue; }
				string tag = m.Groups[2].Value.ToLowerInvariant(), attrs = m.Groups[3].Value;
				if (tag.Length == 0) continue;
				bool close = m.Groups[1].Length > 0;
				if (tag == "script" || tag == "style" || tag == "title") { skip = close ? null : tag; continue; }
				if (tag == "a" && !close) { Flush(); link = Attr(attrs, "href"); linkText = ""; }
				else if (tag == "a" && link != null) { var target = link; page.Items.Add(new Item { Line = "[" + linkText.Trim() + "]", Names = { linkText.Trim() }, Tap = () => Navigate(view, target) }); link = null; }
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
			var renderer = Screen.Renderer(view) as IVisualElementRenderer;
			foreach (Match call in bridge.Matches(html))
				(renderer?.View as ViewRenderer<WebView, Android.Webkit.WebView>)?.Control?.CallJavascriptInterface("JSBridge", "jsMessageHandler", Regex.Unescape(call.Groups[1].Value));
		}

		static string ButtonText(string html, int from) => WebUtility.HtmlDecode(html.Substring(from, Math.Max(0, html.IndexOf("</button>", from, StringComparison.OrdinalIgnoreCase) - from))).Trim();
	}
}
