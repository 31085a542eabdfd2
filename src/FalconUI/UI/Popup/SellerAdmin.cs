/*
 * Opens seller web pages in a popup and restores sign-in and analytics state afterwards. Each Show
 * method reports a screen change, builds a generic web view for a URL, shows it in a titled popup
 * and waits until the popup is closed. The finally block then starts a seller sign-in and reports
 * the caller's source screen, even if showing the popup threw. With waitForReLogin set, the method
 * also waits for that sign-in before returning.
 */
using System.Threading.Tasks;

namespace FalconUI.UI.Popup
{
    public static class SellerAdmin
    {
        public static async Task ShowSellerRegistration(MainPage parent, Utils.Analytics.Screen sourceScreen, bool waitForReLogin = false)
        {
            try
            {
                Utils.Analytics.ScreenChange(Utils.Analytics.Screen.SellerRegistration);
                var webView = new UI.MainView.WebViewGeneric(parent, Utils.Settings.UrlSellerAdmin, Utils.Analytics.Screen.SellerRegistration);
                var webPopup = new WebViewPopup(webView, "Seller Registration");
                await webPopup.Show();
                // Waiting on PopupClosedTask holds back the finally block, and so the sign-in,
                // until the user closes the popup.
                await webPopup.PopupClosedTask;
            }
            finally
            {
                // The sign-in starts whether the try block finished or threw; when it is not
                // awaited, a failure in it does not reach this method's caller.
                var signInTask = Garsania.Services.SignInService.SellerSignIn();
                if( waitForReLogin) await signInTask;
                // This comes after the optional wait, so with waitForReLogin the source screen is
                // reported only once sign-in has finished.
                Utils.Analytics.ScreenChange(sourceScreen);
            }
        }

        public static async Task ShowSellerAdmin(MainPage parent, Utils.Analytics.Screen sourceScreen, bool waitForReLogin = false)
        {
            try
            {
                Utils.Analytics.ScreenChange(Utils.Analytics.Screen.SellerAdmin);
                var webView = new UI.MainView.WebViewGeneric(parent, Utils.Settings.UrlSellerAdmin, Utils.Analytics.Screen.SellerAdmin);
                var webPopup = new WebViewPopup(webView, "Seller Portal");
                await webPopup.Show();
                await webPopup.PopupClosedTask;
            }
            finally
            {
                var signInTask = Garsania.Services.SignInService.SellerSignIn();
                if (waitForReLogin) await signInTask;
                Utils.Analytics.ScreenChange(sourceScreen);
            }
        }

        public static async Task ShowSellerAdminForProductId(MainPage parent, int productId, Utils.Analytics.Screen sourceScreen, bool waitForReLogin = false)
        {
            try
            {
                Utils.Analytics.ScreenChange(Utils.Analytics.Screen.SellerAdmin);
                // Unlike the other two methods, this one uses a URL built from the product id
                // rather than the settings URL as it stands.
                var webView = new UI.MainView.WebViewGeneric(parent, GetAdminURLForProductId(productId), Utils.Analytics.Screen.SellerAdmin);
                var webPopup = new WebViewPopup(webView, "Seller Admin");
                await webPopup.Show();
                await webPopup.PopupClosedTask;
            }
            finally
            {
                var signInTask = Garsania.Services.SignInService.SellerSignIn();
                if (waitForReLogin) await signInTask;
                Utils.Analytics.ScreenChange(sourceScreen);
            }
        }

        // The Full Seller Admin URL is Stored in Settings.  We also need to add the productId to it.
        // HOWEVER, if the root URL is the DEFAULT then the product management URL is built on the
        // default host.  However if it is anything else, then need to make sure the URL uses the
        // host of the configured URL (inCase we are testing against a custom domain)
        public static string GetAdminURLForProductId(int productId)
        {
            string productURL;
            // This is an exact string match, so the same address without its trailing slash takes
            // the else branch.
            if (Utils.Settings.UrlSellerAdmin == "https://store.example/admin/")
            {
                productURL = string.Format("https://store.example/admin/product/manage/{0}", productId);
            }
            else
            {
                var adminUri = new System.Uri(Utils.Settings.UrlSellerAdmin);
                productURL = string.Format("https://{0}/admin/product/manage/{1}", adminUri.Host, productId);
            }
            return productURL;
        }
    }
}
