/*
 * Wraps a given WebViewBase in a full-size popup under a 44-unit black header that holds a title
 * and a close button. The view starts loading its first page as soon as the popup is built.
 */
using FalconDB.ViewModel;
using FalconUI.UI.MainView;
using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using System;
using Xamarin.Forms;

namespace FalconUI.UI.Popup
{
    public class WebViewPopup : CloseablePopup
    {
        /// <summary>
        /// The view is stored in WebView first, then placed in the body row; page loading begins
        /// only after Content is set.
        /// </summary>
        public WebViewPopup(WebViewBase webView, string titleText)
        {
            WebView = webView;
            // A zero-height first row, so only the header and the body take space.
            RowDefinition row0 = new RowDefinition() {Height = new GridLength(0)};

            // Start-aligned with a 10-unit left margin and a 100-unit width, so it covers only the
            // left end of the header row it shares with the title.
            var closeButton = new RoundedOutlineButton
            {
                AutomationId = "webpopupButtonClose",
                LabelHorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                Margin = new Thickness(10, 0, 0, 0),
                WidthRequest = 100,
                BorderColor = Color.Transparent,
                ButtonFillColor = Color.Transparent,
                TextColor = Color.White,
                Text = FontAwesomeLabel.FATimes,
                UseSolidFont = false,
                FontSize = 18,
                Command =  new Command(async () => { await Close(true); })
            };

            var label = new Label
            {
                AutomationId = "webpopupLabelTitle",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = titleText,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };

            var grid = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                BackgroundColor = Color.Black,
                RowDefinitions =
                {
                    row0,
                    new RowDefinition() {Height = new GridLength(44)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
                }
            };

            // The grid has one column, so the label and button overlap in row 1; the button is
            // added after the label so it draws on top and receives taps.
            grid.Children.Add(webView, 0, 2);
            grid.Children.Add(label, 0, 1);
            grid.Children.Add(closeButton, 0, 1);

            Content = grid;

            // Loading starts at construction time, before the popup is shown.
            webView.LoadInitialPage();
        }

        /// <summary>
        /// Exposes the view passed to the constructor; the private setter is only used there.
        /// </summary>
        public WebViewBase WebView
        {
            get;
            private set;
        }
    }
}
