/*
 * Shows a horizontal strip of up to ten cards related to a given card, each with image, name, set,
 * and a price bound to the card. LoadForCardAsync swaps in a loading animation, asks
 * FuncRetrieveListAsync for printing ids, builds card assets from them using the default variant,
 * condition and language of the card's category, and puts one tile per card into a horizontal
 * scroll view. Checks after each await drop results once a different card has been requested.
 * Prices are fetched afterwards without waiting, and tapping a tile raises CardClicked with that
 * tile's card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FalconDB;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconDB.Market;
using FalconUI.Services;
using Garsania.UI.Controls;
using Xamarin.Forms;

namespace FalconUI.UI.Controls
{
    public class ShopSimilarScroller : ContentView
    {
        /// <summary>
        /// Only the first ten ids from the retrieved list are shown; extras are dropped before any
        /// card assets are built.
        /// </summary>
        private const int MAX_SHOWN_CARDS = 10;

        /// <summary>
        /// The card whose strip is shown or loading; compared after each await to detect that a
        /// newer call has taken over.
        /// </summary>
        private CardAsset card;

        public event EventHandler<CardAssetEventArgs> CardClicked;

        //PUBLIC PROPERTIES
        public Func<int, Task<List<int>>> FuncRetrieveListAsync { get; set; }

        public ShopSimilarScroller()
        {

        }

        /// <summary>
        /// Replaces the whole content with animated dots, so any strip already shown disappears
        /// until loading finishes.
        /// </summary>
        public void ShowLoading()
        {
            LoadingIndicatorDots loaderIndicator = new LoadingIndicatorDots
            {
                WidthRequest = 100,
                HeightRequest = 250,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                DotColor = (Color)Application.Current.Resources["TCGmediumGrey"],
            };
            base.Content = loaderIndicator;
            loaderIndicator.Invalidate();
            loaderIndicator.StartAnimation(400);
        }

        /// <summary>
        /// Does nothing when called again with the card it already holds, so repeated calls do not
        /// reload or flash the loader.
        /// </summary>
        public async Task LoadForCardAsync(CardAsset cardAsset)
        {
            if (cardAsset != this.card)
            {
                // Set before awaiting so the checks after each await can tell whether a later call
                // replaced the card.
                this.card = cardAsset;
                ShowLoading();

                List<int> printingIdList = null;
                // With no retrieval function set, the list stays null and the strip shows "No
                // items to display".
                if (FuncRetrieveListAsync != null)
                {
                    printingIdList = await FuncRetrieveListAsync(card.PrintingId);
                }
                // A call for another card made during the fetch owns the strip now.
                if (this.card != cardAsset) return;
                if (printingIdList == null || printingIdList.Count == 0)
                {
                    base.Content = new Label
                    {
                        Text = "No items to display",
                        TextColor = (Color)Application.Current.Resources["TCGmediumLightGrey"],
                        Margin = new Thickness(10, 10, 0, 10),
                    };
                    return;
                }

                // Example: 14 ids give the first 10 via GetRange(0, 10); 10 or fewer pass through
                // untouched.
                if (printingIdList.Count > MAX_SHOWN_CARDS)
                {
                    printingIdList = printingIdList.GetRange(0, MAX_SHOWN_CARDS);
                }

                var categoryEntries = CategoryEntryOptionsHelper.LoadFromDefault();
                // First throws if no entry in the defaults matches the card's category.
                var entryForCurrentCategory = categoryEntries.First(entry => entry.CategoryId == card.CategoryId);

                // Builds the related cards with the category's default variant, condition and
                // language rather than the current card's own.
                List<CardAsset> list = await CardAssetBuilder.LoadListFromPrinting(printingIdList, entryForCurrentCategory.DefaultVariantId, entryForCurrentCategory.DefaultConditionId, entryForCurrentCategory.DefaultLanguageId);
                // A second check is needed because this await can also overlap a newer call.
                if (this.card != cardAsset) return;
                StackLayout stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 6,
                };
                // One tile per built card, in the order the list is returned.
                foreach (CardAsset item in list)
                {
                    stack.Children.Add(BuildViewForSimilarItem(item));
                }
                ScrollView scrollView = new ScrollView
                {
                    Orientation = ScrollOrientation.Horizontal,
                    Content = stack
                };
                base.Content = scrollView;

                // Not awaited, so the strip appears at once; each tile's price label is bound to
                // PriceDisplay and shows whatever that property holds.
                _ = PricingService.FetchPricesForCardList(list, PricingProvider.ElreFenLow, true);
            }
        }

        /// <summary>
        /// Tile layout: the image over a dark backdrop, a 2-unit gap, then name, set and "As low
        /// as" in auto rows, with the price in the last row.
        /// </summary>
        Xamarin.Forms.View BuildViewForSimilarItem(CardAsset item)
        {
            // Keeps only letters for the automation ids, e.g. "Ax-Beak 2" becomes "AxBeak";
            // different names can collapse to the same id.
            string sanitizedName = new string(item.MelrorenName.Where(char.IsLetter).ToArray());

            BoxView bottomFader = new BoxView();
            bottomFader.Color = (Color)Application.Current.Resources["TCGdarkestGrey"];
            BoxView rightFader = new BoxView();
            rightFader.Color = (Color)Application.Current.Resources["TCGdarkestGrey"];

            var imageSourceUri = new UriImageSource
            {
                Uri = new Uri($"https://cdn.example/product/{item.PrintingId}_in_1000x1000.jpg"),
            };

            var imageDefault = new UriImageSource
            {
                Uri = new Uri("https://cdn.example/product/image-missing_in_1000x1000.jpg")
            };

            // The printing's own image is listed before the generic missing-image one.
            List<ImageSource> imageSources = new List<Xamarin.Forms.ImageSource>();
            imageSources.Add(imageSourceUri);
            imageSources.Add(imageDefault);

            FallbackImage imgCard = new Garsania.UI.Controls.FallbackImage
            {
                AutomationId = $"similarscrollerImage{sanitizedName}",
                HeightRequest = 185,
                WidthRequest = 130,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                Aspect = Aspect.AspectFit,
                ImageSources = imageSources
            };

            Label name = new Label
            {
                AutomationId = $"similarscrollerLabel{sanitizedName}",
                Text = item.MelrorenName,
                FontSize = 15,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                Margin = new Thickness(10, 10, 0, 0),
            };
            Label setName = new Label
            {
                Text = item.SetName,
                FontSize = 11,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)Application.Current.Resources["TCGmediumLightGrey"],
                Margin = new Thickness(10, 0, 0, 0),
            };
            Label asLowAs = new Label
            {
                Text = "As low as",
                FontSize = 11,
                TextColor = (Color)Application.Current.Resources["TCGmediumLightGrey"],
                Margin = new Thickness(10, 6, 0, 0),
            };
            // The "$" text is replaced by the binding to PriceDisplay on the item set as binding
            // context.
            Label price = new Label
            {
                AutomationId = $"similarscrollerLabel{sanitizedName}Price",
                BindingContext = item,
                Text = "$",
                FontSize = 18,
                TextColor = Color.White,
                Margin = new Thickness(10, 0, 0, 10),
            };
            price.SetBinding(Label.TextProperty, nameof(CardAsset.PriceDisplay));

            Grid itemGrid = new Grid
            {
                WidthRequest = 150,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(205) },
                    new RowDefinition { Height = new GridLength(2) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                }
            };

            // Faders are added before the image and labels so they sit behind them; the 2-unit row
            // is left uncovered as a gap.
            itemGrid.Children.Add(bottomFader, 0, 0);
            itemGrid.Children.Add(rightFader, 0, 2);
            // Spanning rows two to five puts the dark backdrop behind all four text rows.
            Grid.SetRowSpan(rightFader, 4);

            itemGrid.Children.Add(imgCard, 0, 0);
            itemGrid.Children.Add(name, 0, 2);
            itemGrid.Children.Add(setName, 0, 3);
            itemGrid.Children.Add(asLowAs, 0, 4);
            itemGrid.Children.Add(price, 0, 5);

            var tapRecognizer = new TapGestureRecognizer();
            // The sender is this scroller, not the tile, and the second event argument is null.
            tapRecognizer.Tapped += (s, e) => CardClicked?.Invoke(this, new CardAssetEventArgs(item, null));
            itemGrid.GestureRecognizers.Add(tapRecognizer);
            return itemGrid;
        }
    }
}
