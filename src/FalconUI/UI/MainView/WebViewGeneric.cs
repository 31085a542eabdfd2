/*
 * Web view that opens the URL given at construction as its first page and passes the given
 * analytics screen to the base; embedded actions do nothing.
 */
using static FalconUI.Utils.Analytics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FalconUI.UI.MainView
{
    public class WebViewGeneric : WebViewBase
    {
        public WebViewGeneric(MainPage parent, string url, Screen screen) : base(parent, screen, false)
        {
            initialPageUrl = url;
        }

        public override void LoadInitialPage()
        {
            Open(initialPageUrl);
        }

        public override Task PerformEmbeddedAction(string action)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Held from construction until LoadInitialPage opens it.
        /// </summary>
        private readonly string initialPageUrl;
    }
}
