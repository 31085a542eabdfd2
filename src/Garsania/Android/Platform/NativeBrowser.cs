/*
 * Opens web content outside the app by starting Android activities from the application context.
 * Open hands a URL to whatever app handles a view intent. OpenAutoPostForm builds an HTML page
 * with the given values as hidden inputs, whose onLoad script POSTs the form to the target URL,
 * and sends it to the browser as a data URI.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Garsania.UI.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.NativeBrowser))]
namespace Garsania.Android.Platform
{
	public class NativeBrowser : INativeBrowser
    {
        private static string AUTO_LOAD_FORM = "<html><body onLoad=\"document.getElementById('form').submit()\"><form id='form' target='_self' method='POST' action='{0}'>{1}Redirecting...<br /><input type='submit' value='Continue'></form></body></html>";
        private static string FORM_INPUT_FORMAT = "<input type='hidden' name='{0}' value='{1}' />";

        public NativeBrowser()
        {
        }

		public void Open(string url)
		{
			var uri = global::Android.Net.Uri.Parse(url);
			var intent = new Intent(Intent.ActionView, uri);
			// NewTask is required because the activity is started from the application context
			// rather than from an activity.
			intent.SetFlags(ActivityFlags.NewTask);
			global::Android.App.Application.Context.StartActivity(intent);
		}

		public void OpenAutoPostForm(
			string postUrl,
			Dictionary<string, string> formValues)
		{
			var values = string.Empty;
			foreach (var pair in formValues)
			{
				values += string.Format(FORM_INPUT_FORMAT, pair.Key, pair.Value);
			}
			var form = string.Format(AUTO_LOAD_FORM, postUrl, values);
			// The page is percent-encoded so it can travel inside a data URI; for example, a space
			// becomes %20.
			var html = "data:text/html," + Uri.EscapeDataString(form);
			var intent = Intent.MakeMainSelectorActivity(Intent.ActionMain, Intent.CategoryAppBrowser);
			intent.SetData(global::Android.Net.Uri.Parse(html));
			intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.BroughtToFront);
			global::Android.App.Application.Context.StartActivity(intent);
		}
    }
}
