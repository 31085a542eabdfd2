/*
 * Shows the account web page in the main view: it opens the configured account URL on first load
 * and ignores all embedded actions.
 */
using System.Threading.Tasks;
using FalconUI.Utils;
using static FalconUI.Utils.Analytics;

namespace FalconUI.UI.MainView
{
    public class AccountView : WebViewBase
    {
        public AccountView(MainPage parent) : base(parent, Screen.Account, false)
        {
        }

        public override void LoadInitialPage()
        {
            Open(Settings.UrlAccount);
        }

        public override Task PerformEmbeddedAction(string action)
        {
            return Task.CompletedTask;
        }
    }
}
