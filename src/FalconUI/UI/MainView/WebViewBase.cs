/*
 * Hosts a web view in a two-row grid, with back, forward and menu buttons in the bottom row, as an
 * abstract base whose subclasses supply the start page and handle custom actions. Pages load
 * through Open, which shows a bundled offline page when there is no internet and reloads the start
 * page once connectivity returns. Navigations to the app's own host that carry an embeddedAction
 * query parameter are cancelled and become tab switches, settings, or PerformEmbeddedAction calls.
 * Completed navigations update currentUrl, the forward button and cart analytics, and JavaScript
 * messages sign the user in or out.
 */
using Garsania.UI.Controls;
using FalconUI.Utils;
using Newtonsoft.Json;
using Garsania.UI.Platform;
using Garsania.Services;
using Garsania.UI.Popup;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NLog;
using FalconUI.UI.Controls;
using System.Web;

namespace FalconUI.UI.MainView
{
  /// <summary>
  /// WebViewBase will load the text and modal panels for opening a WebView. All the user has to do is inherit from
  /// this base class and implement LoadInitialPage() and PerformEmbeddedAction().
  /// </summary>
  public abstract class WebViewBase : ContentView, IMainView
  {
    private static NLog.Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Shape of the JSON posted from page script: an empty or missing Authkey means signed out,
    /// otherwise Username and Authkey are used to sign in.
    /// </summary>
    public class SignInJsMessage
    {
      public string Authkey { get; set; }
      public string Username { get; set; }
    }

    /// <summary>
    /// Raised with the raw JSON text of each JavaScript message that deserializes, before the
    /// sign-in state is changed.
    /// </summary>
    public event EventHandler<EventArgs<string>> SignInMessageReceived;

    /// <summary>
    /// Forwarded from every WebView Navigating event before embedded actions are handled, so
    /// subscribers also see navigations that end up cancelled.
    /// </summary>
    public event EventHandler<WebNavigatingEventArgs> WebViewNavigating;

    private MainPage mainPage;
    /// <summary>
    /// True while the offline page shown by Open is displayed; it lets a connectivity change reload
    /// the start page only in that case.
    /// </summary>
    private bool showingNoInternetPage;
    protected readonly FalconWebView webView;
    protected readonly Grid webViewWithButtons;
    protected readonly RowDefinition rowNavigationButtons;
    protected readonly RoundedFillButton backButton;
    protected readonly RoundedFillButton forwardButton;
    private bool showNavigationButtons = true;
    protected readonly Analytics.Screen analyticsScreen;
    /// <summary>
    /// Last URL reported by Navigated, or the first Navigating URL while it is still empty; Copy
    /// Link reads it.
    /// </summary>
    protected string currentUrl;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="parent">A reference to the MainPage, allows the WebView to verify identity if needed</param>
    /// <param name="screen">Analytics log of which screen is being viewed</param>
    /// <param name="includeiOSSpacer">Not used.</param>
    protected WebViewBase(MainPage parent, Analytics.Screen screen, bool includeiOSSpacer = true)
    {
      this.mainPage = parent;
      this.analyticsScreen = screen;
      this.BackgroundColor = Color.White;

      // Create WebView with buttons for navigation in the middle of background content.
      this.webView = new FalconWebView();
      this.webView.AutomationId = "webView";
      // Handlers are attached before any source is set, so the first load raises them too.
      this.webView.Navigating += this.WebView_Navigating;
      this.webView.Navigated += this.WebView_Navigated;
      this.webView.JavascriptMessage += this.WebView_JavascriptMessage;
      Connectivity.ConnectivityChanged += Connectivity_Changed;

      var boxView = new BoxView
      {
        Color = (Color)Xamarin.Forms.Application.Current.Resources["TCGdarkestGrey"],
      };

      this.backButton = new RoundedFillButton();
      this.backButton.AutomationId = "webButtonBack";
      this.backButton.ButtonFillColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGdarkestGrey"];
      this.backButton.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGdarkestGrey"];
      this.backButton.TextColor = Color.White;
      this.backButton.IsEnabled = true;
      this.backButton.Text = FontAwesomeLabel.FAChevronLeft;
      this.backButton.Command = new Command(this.OnGoBack);

      this.forwardButton = new RoundedFillButton();
      this.forwardButton.AutomationId = "webButtonForward";
      this.forwardButton.ButtonFillColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGdarkestGrey"];
      this.forwardButton.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGdarkestGrey"];
      this.forwardButton.TextColor = Color.White;
      // Forward starts disabled and dimmed to 0.4 because a new view has no forward history;
      // WebView_Navigated re-evaluates both after each load.
      this.forwardButton.IsEnabled = false;
      this.forwardButton.Opacity = 0.4;
      this.forwardButton.Text = FontAwesomeLabel.FAChevronRight;
      this.forwardButton.Command = new Command(this.OnGoForward);

      var ellipisButton = new RoundedFillButton();
      ellipisButton.AutomationId = "webButtonEllipsis";
      ellipisButton.ButtonFillColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGdarkestGrey"];
      ellipisButton.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGdarkestGrey"];
      ellipisButton.TextColor = Color.White;
      ellipisButton.Text = FontAwesomeLabel.FAEllipsisH;
      ellipisButton.Command = new Command(async () => await this.OnEllipisClick());

      this.webViewWithButtons = new Grid();
      this.webViewWithButtons.HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
      this.webViewWithButtons.VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
      this.webViewWithButtons.RowSpacing = 0;
      this.webViewWithButtons.ColumnSpacing = 0;
      // Four columns of 60, 60, star and 60: back sits in column 0, forward in column 1 and the
      // menu in column 3, leaving column 2 as flexible gap; on a 360-wide screen that gap is 180.
      this.webViewWithButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
      this.webViewWithButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
      this.webViewWithButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      this.webViewWithButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
      this.webViewWithButtons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
      // Kept as a field so ShowNavigationButtons can collapse this row to 0 and restore it to 44.
      this.rowNavigationButtons = new RowDefinition { Height = new GridLength(44) };
      this.webViewWithButtons.RowDefinitions.Add(rowNavigationButtons);

      this.webViewWithButtons.Children.Add(this.webView, 0, 0);
      Grid.SetColumnSpan(this.webView, 4);

      // The box spans the whole bottom row as a dark bar; it is added before the buttons so they
      // draw on top of it.
      this.webViewWithButtons.Children.Add(boxView, 0, 1);
      Grid.SetColumnSpan(boxView, 4);

      this.webViewWithButtons.Children.Add(this.backButton, 0, 1);
      this.webViewWithButtons.Children.Add(this.forwardButton, 1, 1);
      this.webViewWithButtons.Children.Add(ellipisButton, 3, 1);

      this.Content = this.webViewWithButtons;
    }

    public bool ShowNavigationButtons
    {
      get
      {
        return this.showNavigationButtons;
      }
      set
      {
        this.showNavigationButtons = value;

        // Hiding only zeroes the row height; the buttons stay in the grid, and OnHardwareBack and
        // the forward-button update also read this flag.
        if (this.showNavigationButtons)
        {
          this.rowNavigationButtons.Height = new GridLength(44);
        } else
        {
          this.rowNavigationButtons.Height = new GridLength(0);
        }
      }
    }

    public virtual Task OnAppearingAsync()
    {
      return Task.CompletedTask;
    }

    public virtual Task OnDisappearingAsync()
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// Goes to the initial or home page of the minibrowser
    /// </summary>
    public abstract void LoadInitialPage();

    /// <summary>
    /// Reloads the initial page of the minibrowser
    /// </summary>
    public virtual Task OnTabReselectedAsync()
    {
      // Reselecting the tab drops the current page and loads the start page again.
      this.LoadInitialPage();
      return Task.CompletedTask;
    }

    public virtual void OnGoBack()
    {
      this.webView.GoBack();
    }

    public virtual void OnGoForward()
    {
      this.webView.GoForward();
    }

    private async Task OnEllipisClick()
    {
      // The chosen label is matched against the same strings; any other result does nothing.
      var response = await MenuPopup.ShowMenu(new string[] { "Back to Home", "Copy Link" });
      switch (response)
      {
        case "Back to Home":
          this.LoadInitialPage();
          break;
        case "Copy Link":
          // Nothing is copied and no alert appears until some navigation has set currentUrl.
          if (!string.IsNullOrEmpty(this.currentUrl))
          {
            DependencyService.Get<IClipboard>().CopyToClipboard(this.currentUrl);
            await this.mainPage.DisplayAlert("Copy Link", "A link to the current page has been copied to the clipboard.", "OK");
          }
          break;
      }
    }

    public virtual bool OnHardwareBack()
    {
      // Returns true only when web history consumed the back press; with buttons hidden or no
      // history it returns false so the caller handles back.
      if (this.ShowNavigationButtons && this.webView.CanGoBack)
      {
        this.OnGoBack();
        return true;
      }

      return false;
    }

    public void Open(string url)
    {
      // Only full Internet access loads the URL; any other NetworkAccess value shows the offline
      // page, and the url is not kept, so recovery loads the start page instead.
      if (Connectivity.NetworkAccess == NetworkAccess.Internet)
      {
        this.showingNoInternetPage = false;
        this.webView.Source = url;
      } else
      {
        this.showingNoInternetPage = true;
        this.ShowNoInternet();
      }
    }

    public void ShowNoInternet()
    {
      // The offline page is inline HTML whose relative image src resolves against BaseUrl, the
      // bundled Android asset folder.
      this.webView.Source = new HtmlWebViewSource
      {
        Html = @"<html>
                <head>
                    <title>No Internet</title>
                    <meta name=""viewport"" content=""width=device-width, initial-scale=1"">
                </head>
                <body style=""text-align:center;"">
                    <img id=""falcon-no-internet-image"" src=""nointernet.png"" style=""width:66%;"" />
                    <h2 id=""falcon-no-internet-text"" style=""font-family:Arial,Helvetica,Verdana,sans-serif; color:#4e4e4e;"">
                        Unable to connect to the Internet
                    </h2>
                </body>
            </html>",
        BaseUrl = "file:///android_asset/"
      };
    }

    protected async Task<ScanEventArgs> GetPopupProductScan()
    {
      ScanEventArgs scannedProduct = null;
      // Returns null without opening the scanner while another action holds the busy flag, so
      // callers must handle a null result.
      if (this.mainPage.UIBusy)
      {
        return null;
      }

      try
      {
        // The finally block clears the busy flag even if showing the popup or awaiting the scan
        // throws.
        this.mainPage.UIBusy = true;
        var scannerPopup = new FalconUI.UI.Popup.WebScannerPopup();
        // Show is awaited first, then the ScannedProduct task supplies the result.
        await scannerPopup.Show();
        scannedProduct = await scannerPopup.ScannedProduct;
      } finally
      {
        this.mainPage.UIBusy = false;
      }

      return scannedProduct;
    }

    // Navigation
    /// <summary>
    /// Called every time a navigation event happens.  It performs embedded app actions requested by the web app.
    /// </summary>
    /// <param name="sender">The sender of these events</param>
    /// <param name="e">The events itself</param>
    private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
      WebViewNavigating?.Invoke(this, e);

      if (string.IsNullOrEmpty(this.currentUrl))
      {
        this.currentUrl = e.Url;
      }

      // Host and Query used below come from this parsed URL.
      Uri url = new Uri(e.Url);

      Log.Debug($"Attempting to navigate to: {e.Url}");
      // Only the app's own host is checked; for example a link there with query
      // embeddedAction=gotoSellTab is cancelled and switches to the Sell tab, while the same host
      // without that parameter loads normally.
      if (url.Host == "app.elrefen.com")
      {
        // App embedded action
        var embeddedParameters = HttpUtility.ParseQueryString(url.Query);
        var embeddedAction = embeddedParameters["embeddedAction"];

        if (embeddedAction != null)
        {
          // Cancel is set before the first await: this handler is async void and returns to the
          // WebView at its first await, which is when the WebView reads the args.
          e.Cancel = true;
          switch (embeddedAction)
          {
            // Navigate tab actions
            case "gotoShopTab":
              await this.mainPage.ShowMainView(ViewTab.Shop);
              break;
            case "gotoScanTab":
              await this.mainPage.ShowMainView(ViewTab.Scan);
              break;
            case "gotoCollectionTab":
              await this.mainPage.ShowMainView(ViewTab.Collection);
              break;
            case "gotoSellTab":
              await this.mainPage.ShowMainView(ViewTab.Sell);
              break;
            case "gotoYouTab":
              await this.mainPage.ShowMainView(ViewTab.You);
              break;

            // Modal popup action
            case "gotoSettings":
              await this.mainPage.OpenSettingsAsync();
              break;

            // Actions not handled above go to the subclass, which decides what they mean.
            default:
              await this.PerformEmbeddedAction(embeddedAction);
              break;
          }
        }
      }

      // Reports Cancel after the awaited action has finished, which by then matches what the
      // WebView was told.
      if (!e.Cancel)
      {
        Log.Debug("Navigating to " + url.AbsolutePath + "...");
      } else
      {
        Log.Debug("Canceled navigation to " + url.AbsolutePath + ".");
      }
    }

    /// <summary>
    /// Receives embeddedAction values other than the built-in tab and settings actions; the
    /// navigation is already cancelled when it runs.
    /// </summary>
    public abstract Task PerformEmbeddedAction(string action);

    private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
      // Replaced on every completed navigation, so Copy Link copies the page actually shown.
      this.currentUrl = e.Url;
      Log.Debug($"Navigated to: {e.Url}");

      // Runs on a pool thread after a 100 ms delay; the button update is posted to the main thread
      // because UI properties are set there, while analytics logs from the background thread.
      Task.Run(async () =>
      {
        await Task.Delay(100);
        Device.BeginInvokeOnMainThread(() =>
        {
          // Enabled only when the buttons are shown and history allows forward; opacity follows as
          // 1 when enabled and 0.4 when not.
          this.forwardButton.IsEnabled = this.ShowNavigationButtons && this.webView.CanGoForward;
          this.forwardButton.Opacity = this.forwardButton.IsEnabled ? 1 : 0.4;
        });

        // Add to cart & order complete event logging
        if (!string.IsNullOrEmpty(e.Url))
        {
          // Substring matching counts any URL containing the add-item path, whatever its host or
          // query; if both paths appear, the first branch wins.
          if (e.Url.Contains("/shoppingcart/additem"))
          {
            Analytics.LogEvent(Analytics.Event.WebAddedItemToCart);
          } else if (e.Url.Contains("/shoppingcart/ordercomplete"))
          {
            Analytics.LogEvent(Analytics.Event.WebOrderComplete);
          }
        }
      });
    }

    private void WebView_JavascriptMessage(object sender, EventArgs<string> e)
    {
      // Null args and empty messages are ignored.
      if (!string.IsNullOrEmpty(e?.Value))
      {
        try
        {
          // Deserialization failures and failures in the sign-in calls land in the catch and are
          // reported instead of reaching the WebView.
          var signInMessage = JsonConvert.DeserializeObject<SignInJsMessage>(e.Value);
          this.SignInMessageReceived?.Invoke(this, new EventArgs<string>(e.Value));
          // A message with a Username but no Authkey signs the user out; one carrying both signs
          // in with them.
          if (string.IsNullOrEmpty(signInMessage.Authkey))
          {
            SignInService.UserSignOut();
          } else
          {
            SignInService.UserSignIn(signInMessage.Username, signInMessage.Authkey);
          }
        } catch (Exception ex)
        {
          Garsania.Utils.Logging.ReportError(Log, ex, "Unable to sign in with Javascript Authkey!");
        }
      }
    }

    private void Connectivity_Changed(object sender, ConnectivityChangedEventArgs e)
    {
      // Reloads only when Open showed the offline page and full Internet access is back; calling
      // ShowNoInternet directly does not set the flag, so that page is not recovered here.
      if (this.showingNoInternetPage && e.NetworkAccess == NetworkAccess.Internet)
      {
        this.LoadInitialPage();
      }
    }
  }
}
