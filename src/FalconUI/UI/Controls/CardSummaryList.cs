/*
 * Shows a list of cards under a toolbar row that holds an add-manually button, a sort button and a
 * status label for the card count and total price. The two buttons and the inner list view's
 * selection are raised as events of this control for a parent to handle. Setting CardList moves
 * the TotalChanged and CardAddedOrIncremented subscriptions from the old list to the new one,
 * hands the list to the inner list view and refreshes the status label. Later total changes
 * refresh the label again, and each added or incremented card scrolls the list to that card.
 */
using System;
using System.Globalization;
using FalconDB.Market;
using FalconDB.ViewModel;
using FalconUI.Services;
using NLog;
using Garsania.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FalconUI.UI.Controls
{
    public class CardSummaryList : ContentView
    {
        /// <summary>
        /// Defaults to null; every change, including the first assignment, runs OnCardListChanged,
        /// which keeps the event subscriptions and the status label in step with the current list.
        /// </summary>
        public static readonly BindableProperty CardListProperty =
          BindableProperty.Create("CardList",
              typeof(CardAssetDbList),
              typeof(CardSummaryList),
              null,
              propertyChanged: OnCardListChanged);

        /// <summary>
        /// Built once in the constructor and rewritten by OnCardListTotalChanged; it starts as
        /// "Loading..." until a loaded list is assigned.
        /// </summary>
        Label labelTotalPrice;
        CardListView listviewCards;

        /// <summary>
        /// Raised with the inner list view as sender, not this control, because the list view's own
        /// event is passed straight through.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> CardSelected;
        public event EventHandler<EventArgs> AddManuallyClick;
        public event EventHandler<EventArgs> SortClick;

        //PUBLIC PROPERTIES
        public CardAssetDbList CardList { get { return (CardAssetDbList)GetValue(CardListProperty); } set { SetValue(CardListProperty, value); } }

        public CardSummaryList()
        {
            ContentView viewAddManually = new ContentView
            {
                Padding = new Thickness(10, 0, 0, 0),
                BackgroundColor = (Color)Application.Current.Resources["TCGlightestGrey"],
                Content = new RoundedOutlineButton
                {
                    AutomationId = "cardlistButtonAddManually",
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, true),
                    VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                    Text = FontAwesomeLabel.FAPlus + " Add manually",
                    TextColor = (Color)Application.Current.Resources["TCGsky"],
                    ButtonFillColor = Color.Transparent,
                    BorderColor = Color.Transparent,
                    Command = new Command(() => AddManuallyClick?.Invoke(this, new EventArgs()))
                }
            };

            ContentView viewSort = new ContentView
            {
                BackgroundColor = (Color)Application.Current.Resources["TCGlightestGrey"],
                Content = new RoundedOutlineButton
                {
                    AutomationId = "cardlistButtonSort",
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true),
                    VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                    ButtonFillColor = Color.Transparent,
                    BorderColor = Color.Transparent,
                    TextColor = (Color)Application.Current.Resources["TCGsky"],
                    Text = FontAwesomeLabel.FASortAlphaAsc,
                    Command = new Command(() => SortClick?.Invoke(this, new EventArgs())),
                }
            };

            labelTotalPrice = new Label
            {
                AutomationId = "cardlistLabelTotalPrice",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.End, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Loading...",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["TCGdarkGrey"],
            };

            ContentView viewTotalPrice = new ContentView
            {
                Padding = new Thickness(0, 0, 10, 0),
                BackgroundColor = (Color)Application.Current.Resources["TCGlightestGrey"],
                Content = labelTotalPrice
            };

            listviewCards = new CardListView
            {
                AutomationId = "cardlistListViewCards",
            };
            // Forwards selection unchanged, so handlers receive the list view as sender and its
            // original event arguments.
            listviewCards.CardSelected += (sender, e) =>
            {
                this.CardSelected?.Invoke(sender, e);
            };

            // The top row is 44 units high, with add-manually taking the leftover width, sort a
            // fixed 50 and the total label only as wide as its text; the list fills the star row
            // below.
            Grid grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(44) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                }
            };

            grid.Children.Add(viewAddManually, 0, 0);
            grid.Children.Add(viewSort, 1, 0);
            grid.Children.Add(viewTotalPrice, 2, 0);

            grid.Children.Add(listviewCards, 0, 1);
            // Spanning all three columns lets the list use the full width under the toolbar.
            Grid.SetColumnSpan(listviewCards, 3);

            Content = grid;
        }

        /// <summary>
        /// Unhooks the old list before hooking the new one, so a replaced list can no longer update
        /// this control's label or scroll its view.
        /// </summary>
        private static void OnCardListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var me = (CardSummaryList)bindable;
            var oldCardList = oldValue as CardAssetDbList;
            if (oldCardList != null)
            {
                oldCardList.TotalChanged -= me.OnCardListTotalChanged;
                oldCardList.CardAddedOrIncremented -= me.OnCardAddedOrIncremented;
            }
            var newCardList = newValue as CardAssetDbList;
            me.listviewCards.CardList = newCardList;
            
            if (newCardList != null)
            {
                newCardList.TotalChanged += me.OnCardListTotalChanged;
                newCardList.CardAddedOrIncremented += me.OnCardAddedOrIncremented;
            }

            // Called directly because swapping lists raises no TotalChanged; a null list falls
            // through to "Loading...".
            me.OnCardListTotalChanged(me, new EventArgs());
        }

        /// <summary>
        /// Checks in priority order: no list or not yet loaded, then a load error, then zero cards,
        /// then count and price.
        /// </summary>
        private void OnCardListTotalChanged(object sender, EventArgs e)
        {
            if (CardList == null || !CardList.IsLoaded)
            {
                labelTotalPrice.Text = "Loading...";
            }
            else if (CardList.HadErrorLoading)
            {
                labelTotalPrice.Text = "Error loading!";
            }
            else
            {
                int numCards = CardList.TotalCards;

                // An empty loaded list shows a prompt rather than "0 cards: $0.00".
                if (numCards == 0)
                {
                    labelTotalPrice.Text = "Ready to scan!";
                    return;
                }

                // A fixed en-US culture makes the "c" format use a dollar sign and US separators
                // on every device.
                var cultureUs = new CultureInfo("en-US");
                // Example: 3 cards totalling 12.5 give "3 cards:" and "$12.50" on two lines;
                // exactly 1 card drops the "s".
                labelTotalPrice.Text = $"{numCards} card{(numCards == 1 ? "" : "s")}:\n{CardList.TotalPrice.ToString("c", cultureUs)}";
            }
        }
        private void OnCardAddedOrIncremented(object sender, CardAssetEventArgs e)
        {
            // Null arguments or a null card are ignored rather than scrolled to.
            if (e != null && e.Card != null)
            {
                listviewCards.ScrollToEnd(e.Card);
            }
        }
    }
}
