/*
 * Hosts the trade-in web page inside the app's web view and passes native actions into it.
 * Signed-in users get the configured trade-in page. Everyone else gets an inline HTML page whose
 * button leads to a login page, with a return path back to trade-in. Scanned cards and card lists
 * from other screens reach the page through JavaScript calls to functions the page is expected to
 * define. Card lists wait in loadCards until a navigation shows that AddProductConditionIds
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using FalconUI.Utils;
using FalconUI.UI;
using FalconUI.UI.Controls;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using Garsania.Services;
using Garsania.UI;
using Garsania.UI.Popup;

namespace FalconUI.UI.MainView.Overlay
{
    public class TradeInView : WebViewBase
    {
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public TradeInView(MainPage parent) : base(parent, Analytics.Screen.TradeIn, false)
        {
            webView.Navigated += WebView_Navigated;
            ShowNavigationButtons = false;
        }

        public override void LoadInitialPage()
        {
            if (SignInService.IsSignedIn)
            {
                Open(Settings.UrlTradeIn);
            }
            else
            {
                ShowPlaceholder();
            }
        }

        public void ShowPlaceholder()
        {
            // This is the default login address. When Settings.UrlTradeIn is left at its default,
            // it equals what the branch below would derive, because HttpUtility.UrlEncode turns
            // the path "/buylist" into "%2fbuylist".
            var returnUrl = "https://store.elrefen.com/login?ReturnUrl=%2fbuylist";
            if (Settings.UrlTradeIn != "https://store.elrefen.com/buylist")
            {
                var tradeInUri = new Uri(Settings.UrlTradeIn);
                // For any other trade-in address, the host is kept and the absolute path is sent
                // URL-encoded as ReturnUrl, so login leads back to that page.
                returnUrl = "https://" + tradeInUri.Host + "/login?ReturnUrl=" + HttpUtility.UrlEncode(tradeInUri.AbsolutePath);
            }
            HtmlWebViewSource source = new HtmlWebViewSource();
            source.Html = @"<!doctype html>
<html lang=""en"">
<head>
  <meta charset=""utf-8"">
  <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no"" />
  <meta name=""apple-mobile-web-app-capable"" content=""yes"">
  <meta name=""mobile-web-app-capable"" content=""yes"">
  <meta name=""HandheldFriendly"" content=""true"" />
  <title>Trade-In Login</title>
  <style>
      body {
          font-family: ""Roboto"",""Helvetica Neue"",Helvetica,Arial,sans-serif;
          font-size: 110%;
          background-color: #212121;
          color: white;
          margin: 0;
          text-align: center;
          letter-spacing: 1px;
      }
      div {
          margin: auto;
      }
      div.title {
          background-color: black;
          padding: 15px;
      }
      div.content {
          padding-top: 60px;
          padding-bottom: 60px;
          line-height: 140%;
      }
      div.button {
          margin-left: 30px;
          margin-right: 30px;
          padding: 8px;
          border-radius: 26px;
          border: 3px solid #4c7bdd;
          background-color: #8097de;
          font-weight: bold;
          font-size: 120%;
      }
  </style>
</head>
<body>
    <div class=""title"" id=""falcon-trade-in-title"">Trade-In</div>
    <div class=""content"" id=""falcon-trade-in-content"">
        You must be logged in to use<br>
        ElreFen Trade-In.
    </div>
    <div class=""button"" id=""falcon-trade-in-login-button"" onclick=""window.location='" + returnUrl + @"';"">
        Login
    </div>
</body>
</html>";
            source.BaseUrl = "file:///android_asset/";
            webView.Source = source;
        }

        /// <summary>
        /// Only the "openTradeInScanner" action is handled; any other action string is ignored. A
        /// null scan result does nothing.
        /// </summary>
        public override async Task PerformEmbeddedAction(string action)
        {
            if (action == "openTradeInScanner")
            {
                var result = await GetPopupProductScan();
                if (result != null)
                {
                    await HandleScannedProduct(result);
                }
            }
        }

        private async Task HandleScannedProduct(ScanEventArgs product)
        {
            // Only the first scanned product id is looked up. Nothing happens when no similar
            // printings come back.
            var printingList = await CardInfoBuilder.SimilarPrintingsFromPrintingId(product.ProductsFound[0]);
            if (printingList != null && printingList.SimilarPrintings.Count > 0)
            {
                Analytics.LogCardScanEvent(Analytics.Screen.TradeIn, printingList.MelrorenName, CategoryUI.GetAbbreviation(printingList.CategoryId), product.CurrentFrameMs);
                if (printingList.CategoryId == CategoryUI.CATEGORY_MAGIC)
                {
                    await ToastPopup.ShowToast("Searching for " + printingList.MelrorenName+ "...");
                    // Only CATEGORY_MAGIC is passed on to the page; for example, printings 12 and
                    // 34 become "SearchProductIds([12,34]);". Other categories only get a
                    // five-second toast.
                    var resultIds = string.Join<int>(",", printingList.SimilarPrintings);
                    var jsFunc = "SearchProductIds(["+ resultIds + "]);";
                    webView.Eval(jsFunc);
                }
                else
                {
                    await ToastPopup.ShowToast("Sorry, Trade-In for " + CategoryUI.Get(printingList.CategoryId).ShortName + " cards is not supported at this time.", 5000);
                }
            }
        }

        IList<CardAsset> loadCards;
        /// <summary>
        /// An empty list is ignored. Otherwise the cards are held in loadCards and the initial page
        /// is reloaded. WebView_Navigated injects them once a loaded page defines
        /// AddProductConditionIds, so a user who is not signed in keeps them pending until a later
        /// navigation reaches such a page.
        /// </summary>
        public async Task LoadForCards(IList<CardAsset> cards)
        {
            if (cards.Count > 0)
            {
                await ToastPopup.ShowToast($"Adding {cards.Count} Magic card{((cards.Count>1) ? "s" : "")} to\nTrade-In...");
                loadCards = cards;
                LoadInitialPage();
            }
        }

        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (loadCards != null && !String.IsNullOrEmpty(e.Url))
            {
                // loadCards is checked again after this await because another Navigated event may
                // have consumed it in the meantime. The typeof result is trimmed of surrounding
                // quotes before comparison.
                var functionType = await webView.EvalResult("(typeof AddProductConditionIds);");
                Log.Debug("Pre-JavaScript EvalResult: typeof AddProductConditionIds == " + functionType);
                if (loadCards != null && functionType.Trim('"') == "function")
                {
                    Log.Debug($"Trade-In is loading {loadCards.Count} cards into {e.Url}");
                    // Clearing loadCards before the call means the same cards are injected only
                    // once, even if more navigations follow.
                    var cards = loadCards;
                    loadCards = null;
                    var skus = String.Join<int>(",", cards.Select(card => card.ProductConditionId));
                    var counts = String.Join<int>(",", cards.Select(card => card.Quantity));
                    // Skus and quantities are parallel arrays in the same card order. For example,
                    // sku 5 with quantity 2 and sku 9 with quantity 1 give
                    // "AddProductConditionIds([5,9],[2,1]);".
                    var jsFunc = "AddProductConditionIds([" + skus + "],[" + counts + "]);";
                    webView.Eval(jsFunc);
                }
            }
        }


    }
}
