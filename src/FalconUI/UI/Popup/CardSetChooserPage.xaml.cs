/*
 * Shows the given card in a popup with a list of similar cards, so the user can pick another
 * version of it. The similar cards load in the background; when the task finishes, its
 * continuation fills the list on the UI thread and starts a price fetch for them. Picking an entry
 * copies that entry's data into the original card object, keeps the original quantity and closes
 * the popup.
 */
using System;
using FalconUI.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Garsania.UI.Popup;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using System.Threading.Tasks;
using FalconUI.Services;
using NLog;

namespace FalconUI.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardSetChooserPage : CloseablePopup
    {
        static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The caller's card object; a selection changes it in place rather than returning a new
        /// one.
        /// </summary>
        CardAsset card;
        public CardSetChooserPage(CardAsset selectedCard)
        {
            {
                card = selectedCard;
                InitializeComponent();

                buttonClose.Text = Garsania.UI.Controls.FontAwesomeLabel.FATimes;
                buttonClose.Command = new Command(async () => await Close(true));


                var viewCell = CardListViewCell.CreateSetSelectionViewCell();
                viewCell.View.BackgroundColor = (Color)Application.Current.Resources["TCGdarkGrey"];
                viewCell.View.BindingContext = selectedCard;
                yourVersionView.Content = viewCell.View;
                var cardList = new CardAssetList();

                // Captured here on the constructing thread so the continuation below runs on the
                // UI thread, where the list view can be updated.
                var mainThread = TaskScheduler.FromCurrentSynchronizationContext();

                CardAssetBuilder.LoadSimilarCards(selectedCard).ContinueWith(
                    (Task<System.Collections.Generic.List<CardAsset>> similarCards) =>
                    {
                        // Reading Result on a faulted task would rethrow, so the error is logged
                        // and the list stays empty.
                        if (similarCards.IsFaulted)
                        {
                            Garsania.Utils.Logging.ReportError(Log, similarCards.Exception, "Unable to load similar cards!");
                            return;
                        }

                        // With no similar cards, the list view is never assigned and no prices are
                        // fetched.
                        if (similarCards != null && similarCards.Result != null && similarCards.Result.Count > 0)
                        {
                            foreach (var similarCard in similarCards.Result)
                            {
                                cardList.Add(similarCard);
                            }

                            listviewCards.CardList = cardList;
                            PricingService.FetchPricesForCardList(cardList, true);
                        }
                    },
                    mainThread
                );
            }
        }

        public async void OnCardSetSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedCard = (CardAsset)e.SelectedItem;

            // A null selection is ignored and the popup stays open.
            if (selectedCard == null)
                return;

            // The chosen entry takes the original card's quantity before card copies its data from
            // it.
            selectedCard.Quantity = card.Quantity;
            card.CloneFrom(selectedCard);
            await Close(true);
        }
    }
}
