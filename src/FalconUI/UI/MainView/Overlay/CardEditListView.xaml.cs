/*
 * A Xamarin.Forms overlay for viewing and editing one user card list. Show assigns the list to the
 * embedded summary control, makes the overlay visible, and then loads the list the first time it
 * appears, timing the load and requesting prices. Hide only clears visibility. The ellipsis, sort
 * and manual-add handlers set the main page's UIBusy flag while their menu or popup is open, and
 * those handlers plus card selection do nothing while the flag is set. A subscription to the user
 * list service keeps the title in step with renamed lists.
 */
using FalconUI.UI.Popup;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using FalconDB.ViewModel;
using FalconUI.Services;
using FalconUI.Utils;
using Garsania.UI.Controls;
using Xamarin.Forms;

namespace FalconUI.UI.MainView.Overlay
{
    public partial class CardEditListView : ContentView
    {
        private readonly MainPage mainPage;
        private readonly IDetailViewManager detailViewManager;
        private readonly IShowScanView scanViewManager;

        /// <summary>
        /// Pricing provider the view last compared against, seeded from settings at construction,
        /// so OnAppearingAsync can refetch prices once after the setting changes.
        /// </summary>
        FalconDB.Market.PricingProvider lastUpdatedPricingProvider;

        public CardEditListView(MainPage parent, IDetailViewManager detailManager, IShowScanView showScanView)
        {
			mainPage = parent;
            this.lastUpdatedPricingProvider = Utils.Settings.PricingProvider;
            detailViewManager = detailManager;
            scanViewManager = showScanView;

			InitializeComponent();

			buttonClose.FAIcon = FontAwesomeLabel.FAChevronLeft;
			buttonClose.Command = new Command(async () => await this.Hide());
			buttonEllipsis.FAIcon = FontAwesomeLabel.FAEllipsisH;
			buttonEllipsis.Command = new Command(async () => await OnButtonEllipsisClick());

			buttonScan.Text = $"{FontAwesomeLabel.FACameraAlt} Add with Scanner";
            buttonScan.LabelPadding = new Thickness(20, 0, 20, 0);
            buttonScan.Command = new Command(async () => await OnButtonScanClick());

			UserListService.Instance.PropertyChanged += UserListService_PropertyChanged;
        }

        /// <summary>
        /// Passes straight through to the summary control; the private setter means only Show and
        /// OnAppearingAsync replace the displayed list.
        /// </summary>
        public CardAssetDbList CardList
        {
            get
            {
                return this.cardSummaryList.CardList;
            }
            private set
            {
                this.cardSummaryList.CardList = value;
            }
        }

        public async Task Show(CardAssetDbList cardlist, string listName)
		{
			this.CardList = cardlist;
            labelListName.Text = listName;
            this.IsVisible = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Invalidate the buttons to ensure repaint
                buttonClose.Invalidate();
                buttonEllipsis.Invalidate();
                buttonScan.Invalidate();
            });

			// Awaited after IsVisible is set, so the overlay is already showing while an unloaded
			// list is being loaded.
			await OnAppearingAsync();
		}

		public Task Hide()
		{
            if (this.IsVisible)
			{
			    // Remove from the layout
                this.IsVisible = false;
            }
			return Task.CompletedTask;
		}

		public async Task OnAppearingAsync()
		{
            // A null or already loaded list skips loading and falls through to the provider check;
            // if the provider is also unchanged, nothing happens.
            if (this.CardList != null && !this.CardList.IsLoaded)
            {
                CardAssetDbList cardListTemp = this.CardList;
                // The summary control is given null for the duration of Load and gets the list
                // back only once loading completes.
                this.CardList = null;

                Stopwatch timeSpent = new Stopwatch();
                timeSpent.Start();
                await cardListTemp.Load();
                timeSpent.Stop();

                this.CardList = cardListTemp;
                // Elapsed time is truncated to whole milliseconds, e.g. 1234.9 ms is logged as
                // 1234.
                Analytics.LogCardListLoadedEvent(this.CardList.UserListId, this.CardList.Count, (int)timeSpent.Elapsed.TotalMilliseconds);
                PricingService.FetchPricesForCardList(this.CardList, true);
            }
            else if (lastUpdatedPricingProvider != Utils.Settings.PricingProvider)
            {
                // once per open fetch prices if the pricing provider has changed
                lastUpdatedPricingProvider = Utils.Settings.PricingProvider;
                PricingService.FetchPricesForCardList(this.CardList, true);
            }
		}

		private void UserListService_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// If the user list service updates the name of a user list
			// then need to update our screen
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(UserListService.UserLists))
			{
				// Matches on the model id against the shown list's UserListId; with no match the
				// label keeps its current text.
				var userListViewChanged = UserListService.Instance.UserLists.FirstOrDefault(
					u => u.Model?.Id == this.CardList?.UserListId);
				if (userListViewChanged != null)
				{
					this.labelListName.Text = userListViewChanged.Name;
				}
			}
        }

        public async Task OnButtonEllipsisClick()
        {
            // Returns immediately, without queuing, when another popup holds the busy flag.
            if (mainPage.UIBusy)
            {
                return;
            }

            // Flag is released when ExportPage menu is closed (after actions have been taken)
            try
            {
                mainPage.UIBusy = true;
                await ExportPage.ShowMenu(mainPage, this.CardList, true);
            }
            finally { mainPage.UIBusy = false; }
        }

        async void OnSortClicked(object sender, EventArgs e)
        {
            if (mainPage.UIBusy)
            {
                return;
            }

            // Flag is released when ExportPage sort menu is closed (after actions have been taken)
            try
            {
                mainPage.UIBusy = true;
                Analytics.LogEventWithScreen(Analytics.Event.SortClicked, Analytics.Screen.CollectionEdit);
                await ExportPage.ShowSortListMenu(mainPage, this.CardList);
            }
            finally { mainPage.UIBusy = false; }
        }

        async void OnAddManuallyClicked(object sender, EventArgs e)
        {
            if (mainPage.UIBusy)
            {
                return;
            }

            // Flag is released when CardSearchPopup is closed (after all cards selected for addition)
            try
            {
                mainPage.UIBusy = true;

                CardSearchPopup cardSearchPopup = new CardSearchPopup(this.CardList);
                await cardSearchPopup.Show();

                // Show completes once the popup is displayed; this second await is what keeps the
                // flag set until the popup closes.
                await cardSearchPopup.PopupClosedTask;
            }
            finally
            {
                // Placed in finally so the analytics screen returns to the edit view even if the
                // popup throws.
                Analytics.ScreenChange(Analytics.Screen.CollectionEdit);
                mainPage.UIBusy = false;
            }
        }

        public async void OnCardSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Card selection respects the busy flag but never sets it.
            if (mainPage.UIBusy)
            {
                return;
            }

            var cardAsset = (CardAsset)e.SelectedItem;
            // A null selected item, as when the selection is cleared, produces no event and opens
            // nothing.
            if (cardAsset == null)
            {
                return;
            }

            Analytics.LogCardEvent(
                Analytics.Event.CardListItemTapped,
                Analytics.Screen.CollectionEdit,
                cardAsset.MelrorenName,
                cardAsset.Category.GameAbbreviation);

            await this.detailViewManager.OpenDetailViewAsync(cardAsset);
		}

        public Task OnButtonScanClick()
        {
            // No busy-flag check here; the scan manager's task is returned directly to the button
            // command.
            return this.scanViewManager.ShowScanViewAsync();
        }
    }
}
