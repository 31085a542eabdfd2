/*
 * Hosts the Scan tab: a scan view bound to the card list stored under the old scan list id, with a
 * detail view layered over it and hidden until a card is opened. Appearing and disappearing are
 * passed on to the scan view only. Opening a card waits until the detail view closes, then removes
 * the card from the list if its quantity became zero.
 */
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using System;
using System.Threading.Tasks;
using FalconUI.UI.MainView.Overlay;
using Xamarin.Forms;

namespace FalconUI.UI.MainView
{
    /// <summary>
    /// The main page for the Scan tab.
    /// </summary>
    public class ScanView : ContentView, IMainView, IDetailViewManager
    {
        public ScanView(MainPage parent)
        {
            mainPage = parent;
            cardList = CardAssetDbList.GetByUserListId(UserListHelper.OLD_SCAN_LIST_ID);
            cardScanView = new CardScanView(mainPage, this, false);
            cardScanView.CardList = cardList;
            cardDetailView = new CardDetailView(mainPage);
            cardDetailView.IsVisible = false;
            Content = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Children = {
                    cardScanView,
                    cardDetailView
                }
            };
        }

        public Task OnAppearingAsync()
        {
            return cardScanView.OnAppearingAsync();
        }

        public Task OnDisappearingAsync()
        {
            return cardScanView.OnDisappearingAsync();
        }

        public bool OnHardwareBack()
        {
            // True only when the detail view was open and got hidden, so a false result leaves the
            // back press for the caller to handle.
            bool result = false;
            if (cardDetailView.IsVisible)
            {
                cardDetailView.Hide();
                result = true;
            }
            return result;
        }

        public Task OnTabReselectedAsync()
        {
            if (cardDetailView.IsVisible)
            {
                cardDetailView.Hide();
            }
            return Task.CompletedTask;
        }

        public async Task OpenDetailViewAsync(CardAsset card)
        {
            // Opening detail view for the card
            await cardDetailView.Show(card);
            // Waits for the close so that the quantity check below sees any edit made in the
            // detail view.
            await cardDetailView.DetailViewClosedTask;

            // Removing card if quantity set to 0
            if (card.Quantity == 0)
            {
                cardList.Remove(card);
            }
        }

        private MainPage mainPage;
        private CardScanView cardScanView;
        private CardDetailView cardDetailView;
        private CardAssetDbList cardList;
    }
}
