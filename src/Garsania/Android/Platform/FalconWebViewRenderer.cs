using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using Java.Interop;
using Garsania.Android.Platform;
using Garsania.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Garsania.UI.Controls.FalconWebView), typeof(Garsania.Android.Platform.FalconWebViewRenderer))]
namespace Garsania.Android.Platform
{
    /// <summary>
    /// The custom WebView allows us to set some support and communication links that Xamarin can't
    /// Due to real poor support for JS/C# Communiations, this is a HUGE help to bridge that gap.
    /// </summary>
    public class FalconWebViewRenderer : WebViewRenderer
    {
        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public FalconWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Only FalconWebView gets the JS bridge, custom settings and the EvalResult hook.
            if(e.NewElement is FalconWebView webView)
            {
                webView.EvalResult = EvalJavascriptAsync;

                if (Control != null)
                {
                    //status of Settings in the new version of Xamarin is it might be null
                    WebSettings webSettings = Control.Settings;
                    if (webSettings != null)
                    {
                        AppInfo appInfo = new AppInfo();

                        //this creates an agent identifier that we can use to let Web2 servers know who is accessing ElreFen data
                        string agentIdentifier = FalconWebView.ConstructUserAgentString(webSettings.UserAgentString, appInfo.AppVersion);

                        webSettings.UserAgentString = agentIdentifier;
                        webSettings.BuiltInZoomControls = true;
                        // Pinch zoom stays enabled while the on-screen zoom buttons are hidden.
                        webSettings.DisplayZoomControls = false;
                        webSettings.UseWideViewPort = true; //make sure the native screen resolution is respected!!
                        webSettings.SetSupportMultipleWindows(false); //can also manage window launches if needed to create new browser

                        webSettings.JavaScriptEnabled = true;
                        // Pages reach the app through window.JSBridge.jsMessageHandler(message).
                        Control.AddJavascriptInterface(new JSBridge(webView), "JSBridge");
                    }
                }
            }
        }

        //This method is used to invoke JS commands from C#.
        private async Task<string> EvalJavascriptAsync(string javascript)
        {
            var reset = new System.Threading.ManualResetEvent(false);
            string response = string.Empty;
            Device.BeginInvokeOnMainThread(() =>
            {
                //Control may be null at this point
                if (Control != null)
                {
                    Control.EvaluateJavascript(javascript, new JavascriptCallback(r =>
                    {
                        response = r;
                        reset.Set();
                    }));
                }
                else
                {
                    reset.Set();
                }
            });
            // The wait runs on a pool thread so the caller's thread is not blocked. The handle is
            // released once set; after a timeout a late callback may still set it, so it is kept.
            if (await Task.Run(() => reset.WaitOne(3000)))
                reset.Dispose();
            return response;
        }

        private class JavascriptCallback : Java.Lang.Object, IValueCallback
        {
            Action<string> _callback;
            public JavascriptCallback(Action<string> callback)
            {
                _callback = callback;
            }

            public void OnReceiveValue(Java.Lang.Object value)
            {
                // A null value becomes an empty string via Convert.ToString.
                _callback?.Invoke(Convert.ToString(value));
            }
        }

        // The value of this class is, javascript can call to the app!
        private class JSBridge : Java.Lang.Object
        {
            FalconWebView _webView;

            public JSBridge(FalconWebView webView)
            {
                _webView = webView;
            }

            [global::Android.Webkit.JavascriptInterface]
            [Export("jsMessageHandler")]
            public void jsMessageHandler(string message)
            {
                _webView.SendJavaScriptMessage(message);
            }
        }

    }
}
