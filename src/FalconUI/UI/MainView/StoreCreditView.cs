/*
 * Web view that opens the store credit address from Settings as its first page, passes the Account
 * analytics screen to the base, and ignores every embedded action.
 */
using FalconUI.Utils;
using static FalconUI.Utils.Analytics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FalconUI.UI.MainView
{
    public class StoreCreditView : WebViewBase
    {
        public StoreCreditView(MainPage parent) : base(parent, Screen.Account, false)
        {
        }

        public override void LoadInitialPage()
        {
            Open(Settings.UrlStoreCredit);
        }

        public override Task PerformEmbeddedAction(string action)
        {
            return Task.CompletedTask;
        }
    }
}
