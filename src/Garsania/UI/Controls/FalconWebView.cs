/*
 * Extends the forms web view with a bindable string-to-task-of-string delegate that flows outward
 * to its binding source, an event raised through SendJavaScriptMessage, and a helper that builds a
 * user-agent string.
 */
using System;
using System.Threading.Tasks;
using FalconUI.Utils;
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
    public class FalconWebView : Xamarin.Forms.WebView
    {
        /// <summary>
        /// OneWayToSource means a delegate assigned on the control is pushed to the bound property,
        /// never the reverse.
        /// </summary>
        public static BindableProperty EvalResultProperty =
            BindableProperty.Create(propertyName: nameof(EvalResult),
                returnType: typeof(Func<string, Task<string>>),
                declaringType: typeof(FalconWebView),
                defaultBindingMode: BindingMode.OneWayToSource);

        public Func<string, Task<string>> EvalResult
        {
            get { return (Func<string, Task<string>>)GetValue(EvalResultProperty); }
            set { SetValue(EvalResultProperty, value); }
        }

        public event EventHandler<FalconUI.Utils.EventArgs<string>> JavascriptMessage;

        public FalconWebView()
        {
        }

        public void SendJavaScriptMessage(string message)
        {
            // The null-conditional invoke makes this a no-op when nothing has subscribed.
            JavascriptMessage?.Invoke(this, new FalconUI.Utils.EventArgs<string>(message));
        }

        public static string ConstructUserAgentString(string originalUserAgent, string versionString)
        {
            // Appends a fixed token after the given agent, e.g. "Mozilla/5.0" and "2.1" give
            // "Mozilla/5.0 embedded-mobile-app/2.1".
            return string.Format("{0} embedded-mobile-app/{1}", originalUserAgent, versionString);
        }
    }
}
