/*
 * Hosts the shop web page and turns a scanned product into shop navigation. An embedded scanner
 * request awaits a product-scan popup, then HandleScannedProduct logs the scan, shows a toast and
 * opens either a name search or the product's own page. Shop links keep one hard-coded address
 * when the configured shop URL matches it exactly, and otherwise reuse only the configured host.
 * Back and forward navigation are logged as analytics events.
 */
using System;
using System.Threading.Tasks;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.UI.Controls;
using FalconUI.Utils;
using static FalconUI.Utils.Analytics;
using FalconUI.ViewModel;
using Garsania.UI.Popup;

namespace FalconUI.UI.MainView
{
    public class ShopView : WebViewBase
    {
        public ShopView(MainPage parent) : base(parent, Screen.Shop, true)
        {
        }

        public override void LoadInitialPage()
        {
            Open(Settings.UrlShop);
        }

        public override void OnGoBack()
        {
            base.OnGoBack();
            Analytics.LogEventWithScreen(Event.WebGoBack, Screen.Shop);
        }

        public override void OnGoForward()
        {
            base.OnGoForward();
            Analytics.LogEventWithScreen(Event.WebGoForward, Screen.Shop);
        }

        public override async Task PerformEmbeddedAction(string action)
        {
            // Unrecognised action strings fall through and complete with no effect; a null popup
            // result skips handling.
            switch (action) {
                case "openShopScanner":
                    ScanEventArgs e = await GetPopupProductScan();
                    if (e != null) {
                        await HandleScannedProduct(e);
                    }
                    break;
            }
        }

        private async Task HandleScannedProduct(ScanEventArgs product)
        {
            // Only the first found product is used, so an empty list would throw here.
            int productId = product.ProductsFound[0];
            CardInfoBuilder.CardMelrorenNameAndSimilarCount card = await CardInfoBuilder.MelrorenNameAndSimilarCountFromId(productId);
            if (card == null) return;

            Analytics.LogCardScanEvent(Screen.Shop, card.MelrorenName, CategoryUI.GetAbbreviation(card.CategoryId),
                                                 product.CurrentFrameMs, false);

            await ToastPopup.ShowToast("Searching for " + card.MelrorenName + "...", 2500);

            // With more than one printing, the shop is searched by URL-encoded name, and an empty
            // name opens nothing; with one or zero printings, the product page opens directly.
            if (card.SimilarPrintingsCount > 1) {
                if (!string.IsNullOrEmpty(card.MelrorenName)) {
                    string encodedCardName = System.Web.HttpUtility.UrlEncode(card.MelrorenName);

                    if (Settings.UrlShop == "https://www.elrefen.com/") {
                        Open("https://www.elrefen.com/search/all/product?q=" + encodedCardName);
                    }
                    else {
                        // Only the host is kept, so any path, port or scheme in the configured URL
                        // is dropped.
                        Uri uri = new Uri(Settings.UrlShop);
                        Open("https://" + uri.Host + "/search/all/product?q=" + encodedCardName);
                    }
                }
            }
            else {
                ShowShopForProductId(productId);
            }
        }

        public void ShowShopForProductId(int productId)
        {
            Open(GetURLForProductId(productId));
        }

        public static string GetURLForProductId(int productId)
        {
            if(Settings.UrlShop == "https://www.elrefen.com/") {
                return (string.Format("https://www.elrefen.com/product/{0}", productId));
            }

            Uri uri = new Uri(Settings.UrlShop);
            return (string.Format("https://{0}/product/{1}", uri.Host, productId));
        }

        public async Task ShowShopForListo(Listo listo)
        {
            Open(await listo.FetchPublishedUrl());
        }
    }
}
