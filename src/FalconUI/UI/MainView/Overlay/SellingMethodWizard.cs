/*
 * Builds the wizard step where the user chooses between listing a card on the marketplace and
 * trading it in, each option shown with its own live price. The constructor fills the base
 * wizard's title, subtitle, details and help box. It then lays out two identical five-row panels
 * in one grid and wires each panel's single-item list to an analytics event plus the matching
 * caller-supplied callback. Prices start as a placeholder and are filled in after OnAppearingAsync
 * starts two independent price fetches, whose continuations write to the labels on the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using FalconDB;
using FalconDB.ViewModel;
using FalconDB.Market;
using FalconUI.Services;
using FalconUI.Utils;
using FalconUI.UI.Controls;
using Garsania.UI;
using Garsania.Services;
using Garsania.Utils;

namespace FalconUI.UI.MainView.Overlay
{
    public class SellingMethodWizard : WizardViewBase
    {
        /// <summary>
        /// These labels are kept as fields because OnAppearingAsync updates them after the
        /// constructor has finished building the layout.
        /// </summary>
        Label labelSellPrice;
        Label labelTradeInPrice;

        /// <summary>
        /// clickBack and clickClose go to the base class. clickTradeIn and clickSell are invoked
        /// only from the list selection handlers and may be null.
        /// </summary>
        public SellingMethodWizard(MainPage parent, CardAsset cardAsset, Action clickTradeIn, Action clickSell, Action clickBack, Action clickClose) : base(parent, cardAsset, clickBack, clickClose)
        {
            labelTitle.Text = "Selling Method";

            labelSubtitle.Text = "MARKETPLACE OR TRADE-IN?";

            labelDetails.Text = "Sell on ElreFen.com for maximum value or turn cards into cash faster by trading them in.";
            rowSubtitleDetails.Height = new GridLength(54);

            helpLinkBox.TitleText = "NOT SURE WHAT TO CHOOSE?";
            helpLinkBox.DetailText = "Learn which option is right for you.";
            helpLinkBox.HelpUrl = "https://help.elrefen.com/hc/en-us/articles/360025779033";

            // This single-column grid holds both panels. Zero spacing lets each background bar run
            // flush across the rows it spans.
            var grid = new Grid()
            {
                Margin = new Thickness(10, 15, 10, 15),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            // Rows 0-4 form the sell panel, and rows 5-9 repeat the same heights for the trade-in
            // panel: logo 50, header 25, price 40, footer 30 and button list 70. Each panel is
            // therefore 215 units tall and the grid 430.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(70) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(70) });
            var barSell = new BoxView() { Color = (Color)Application.Current.Resources["TCGdarkestGrey"] };
            var logoSell = new Image() { Source = "logo_primary.png", Margin = new Thickness(0, 10, 0, 0) };
            var textHeaderSell = new Label() { Text = "List your card for sale on ElreFen.com.", Margin = new Thickness(0, 5, 0, 0),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false), VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                TextColor = Color.White, FontSize = 14 };
            // "$..." stays visible until the market-price fetch started in OnAppearingAsync
            // completes.
            labelSellPrice = new Label() { Text = "$...", HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false), VerticalOptions = new LayoutOptions(LayoutAlignment.End, false),
                TextColor = Color.White, FontSize = 24 };
            var textFooterSell = new Label()
            {
                Text = "MARKET PRICE",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                TextColor = (Color)Application.Current.Resources["TCGgrey"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 11
            };

            var listChoicesSell = new List<WizardListView.WizardListViewItem>();
            listChoicesSell.Add(new WizardListView.WizardListViewItem() { Title = "Sell Through Marketplace" });
            // The bottom margin of 20 separates the sell panel from the trade-in panel below it;
            // the trade-in list has no bottom margin.
            var listViewSell = new WizardListView()
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                Margin = new Thickness(0, 3, 0, 20),
                ItemsSource = listChoicesSell
            };
            // Each list holds one item, so any selection means the user chose this option. The
            // analytics event is logged first, then the callback is invoked if one was given.
            listViewSell.ItemSelected += (object s, SelectedItemChangedEventArgs e) =>
            {
                Analytics.LogEvent(Analytics.Event.SellItemMarketplaceClicked);
                clickSell?.Invoke();
            };
            var barTradeIn = new BoxView() { Color = (Color)Application.Current.Resources["TCGdarkestGrey"] };
            var logoTradeIn = new Image() { Source = "logo_tradein.png", Margin = new Thickness(0, 10, 0, 0) };
            var textHeaderTradeIn = new Label()
            {
                Text = "Ship today and get paid when we receive your cards.",
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                TextColor = Color.White,
                FontSize = 14
            };
            // This label also starts as "$..." and is replaced when the trade-in high fetch in
            // OnAppearingAsync completes.
            labelTradeInPrice = new Label()
            {
                Text = "$...",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.End, false),
                TextColor = Color.White,
                FontSize = 24
            };
            var textFooterTradeIn = new Label()
            {
                Text = "TRADE-IN HIGH",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                TextColor = (Color)Application.Current.Resources["TCGgrey"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 11
            };
            var listChoicesTradeIn = new List<WizardListView.WizardListViewItem>();
            listChoicesTradeIn.Add(new WizardListView.WizardListViewItem() { Title = "Trade In Now" });
            var listViewTradeIn = new WizardListView()
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                Margin = new Thickness(0, 3, 0, 0),
                ItemsSource = listChoicesTradeIn
            };
            // This follows the same pattern as the sell list: the analytics event first, then
            // clickTradeIn if it is not null.
            listViewTradeIn.ItemSelected += (object s, SelectedItemChangedEventArgs e) => 
            {
                Analytics.LogEvent(Analytics.Event.SellItemTradeInClicked);
                clickTradeIn?.Invoke();
            };


            // The bar is added first and spans rows 0-3, so the logo, header, price and footer
            // added after it sit on top of it. The list in row 4 lies outside the bar.
            grid.Children.Add(barSell, 0, 0);
            Grid.SetRowSpan(barSell, 4);
            grid.Children.Add(logoSell, 0, 0);
            grid.Children.Add(textHeaderSell, 0, 1);
            grid.Children.Add(labelSellPrice, 0, 2);
            grid.Children.Add(textFooterSell, 0, 3);
            grid.Children.Add(listViewSell, 0, 4);
            // The same structure is shifted down five rows: the trade-in bar covers rows 5-8 and
            // its list sits in row 9.
            grid.Children.Add(barTradeIn, 0, 5);
            Grid.SetRowSpan(barTradeIn, 4);
            grid.Children.Add(logoTradeIn, 0, 5);
            grid.Children.Add(textHeaderTradeIn, 0, 6);
            grid.Children.Add(labelTradeInPrice, 0, 7);
            grid.Children.Add(textFooterTradeIn, 0, 8);
            grid.Children.Add(listViewTradeIn, 0, 9);

            AddMainContent(grid);
        }

        /// <summary>
        /// Starts both price fetches without awaiting them and returns a completed task at once.
        /// The wizard therefore appears immediately, and each label updates on its own whenever its
        /// fetch finishes, in either order.
        /// </summary>
        public override Task OnAppearingAsync()
        {
            PricingService.FetchPriceForCard(Card, PricingProvider.ElreFenMarketGeneral).ContinueWith(
                 (priceQuote) =>
                 {
                     // "$err" is shown when the fetch fails or no quote comes back.
                     var priceDisplay = "$err";
                     // A faulted or cancelled task, or a completed one with a null quote, leaves
                     // "$err". Reading Result only after checking RanToCompletion keeps the
                     // fetch's exception from being rethrown here.
                     if (priceQuote.Status == TaskStatus.RanToCompletion && priceQuote.Result != null)
                     {
                         priceDisplay = priceQuote.Result.PriceDisplay;
                     }
                     // The continuation may run off the UI thread, so the label update is
                     // marshalled to the main thread.
                     Device.BeginInvokeOnMainThread(() =>
                     {
                         labelSellPrice.Text = priceDisplay;
                     });
                 });
            // The trade-in high price is handled exactly like the market price above but written
            // to labelTradeInPrice.
            PricingService.FetchPriceForCard(Card, PricingProvider.ElreFenTradeInHigh).ContinueWith(
                 (priceQuote) =>
                 {
                     var priceDisplay = "$err";
                     if (priceQuote.Status == TaskStatus.RanToCompletion && priceQuote.Result != null)
                     {
                         priceDisplay = priceQuote.Result.PriceDisplay;
                     }
                     Device.BeginInvokeOnMainThread(() =>
                     {
                         labelTradeInPrice.Text = priceDisplay;
                     });
                 });
            return Task.CompletedTask;
        }

    }
}
