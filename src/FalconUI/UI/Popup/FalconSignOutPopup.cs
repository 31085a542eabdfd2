/*
 * Shows the logout page in a popup web view with its navigation buttons hidden. The popup closes
 * when logout is evidently over: a navigation to a URL without logout in it, a JavaScript sign-in
 * message, or a sign-in change flag from the message service.
 */
using Garsania.Services;
using Rg.Plugins.Popup.Extensions;
using FalconUI.UI.MainView;
using Xamarin.Forms;
using NLog;
using FalconUI.Utils;

namespace FalconUI.UI.Popup
{
  public class FalconSignOutPopup : WebViewPopup
  {
    public FalconSignOutPopup(MainPage parent) : base(
        new WebViewGeneric(parent, Settings.UrlLogout, Analytics.Screen.UserSignOut),
        "Logout")
    {
      MessageService.OnFlagRaised += OnFlagRaised;

      this.WebView.ShowNavigationButtons = false;
      this.WebView.SignInMessageReceived += this.WebView_SignInMessageReceived;
      this.WebView.WebViewNavigating += this.WebView_WebViewNavigating;
    }

    private void WebView_WebViewNavigating(object sender, WebNavigatingEventArgs e)
    {
      // Any navigation whose URL lacks the substring logout is treated as leaving the logout flow.
      if (!string.IsNullOrEmpty(e?.Url) && !e.Url.Contains("logout"))
      {
        this.Close();
      }
    }

    private void WebView_SignInMessageReceived(object sender, EventArgs<string> e)
    {
      this.Close();
    }

    private void OnFlagRaised(MessageService.Events eventType, MessageService.FlagRaisedEventArgs e)
    {
      if (eventType == MessageService.Events.UserSignInChanged)
      {
        e.Handled = true;
        Close();
      }
    }

    protected override void OnDisappearing()
    {
      // MessageService.OnFlagRaised is static, so without this removal it would keep calling into
      // the closed popup.
      MessageService.OnFlagRaised -= OnFlagRaised;
      this.WebView.SignInMessageReceived -= this.WebView_SignInMessageReceived;

      base.OnDisappearing();
    }
  }
}
