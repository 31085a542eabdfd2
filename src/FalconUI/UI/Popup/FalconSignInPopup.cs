/*
 * Shows the login page in a web-view popup and closes it when the web view reports a sign-in
 * message or the message service raises a UserSignInChanged event.
 */
using System;

using FalconUI.UI.MainView;
using FalconUI.Utils;
using Garsania.Services;
using Xamarin.Forms;

namespace FalconUI.UI.Popup
{
	public class FalconSignInPopup : WebViewPopup
	{
		public FalconSignInPopup(MainPage parent) : base(new WebViewGeneric(parent, Settings.UrlLogin, Analytics.Screen.UserSignIn), "Login")
		{
			MessageService.OnFlagRaised += OnFlagRaised;

			WebView.ShowNavigationButtons = false;
			WebView.SignInMessageReceived += WebView_SignInMessageReceived;
		}

		void WebView_SignInMessageReceived(object sender, EventArgs<string> e)
		{
			this.Close(true);
		}

		void OnFlagRaised(MessageService.Events eventType, MessageService.FlagRaisedEventArgs e)
		{
			if (eventType == MessageService.Events.UserSignInChanged)
			{
				e.Handled = true;
				this.Close(true);
			}
		}

		protected override void OnDisappearing()
		{
			// MessageService is used through its type name, so without removing the handler it
			// would keep this popup referenced and close it again on later sign-in changes.
			MessageService.OnFlagRaised -= OnFlagRaised;
			WebView.SignInMessageReceived -= WebView_SignInMessageReceived;

			base.OnDisappearing();
		}

	}
}
