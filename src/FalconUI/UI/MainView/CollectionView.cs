/*
 * Runs the collection tab, which lists the user's card lists and stacks three full-size overlay
 * views (list editing, scanning and card detail) over that list in the same grid. Lists come from
 * the UserListService singleton. Choosing, creating or importing a list makes the editor show a
 * CardAssetDbList looked up by the list's id. That card list is kept in activeCardList, and the
 * scan view and the post-detail removal step also use it. The main page's UIBusy flag stops menu
 * and popup actions from overlapping, and the host is expected to forward appearing, disappearing,
 * back and tab-reselect events here.
 */
using FalconDB.DataModel;
using FalconDB.ViewModel;
using FalconUI.Services;
using FalconUI.UI.Controls;
using FalconUI.UI.MainView.Overlay;
using FalconUI.UI.Popup;
using FalconUI.Utils;
using FalconUI.ViewModel;
using Garsania.UI.Popup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FalconUI.UI.MainView
{
    public partial class CollectionView : ContentView, IMainView, IDetailViewManager, IShowScanView
    {
        /// <summary>
        /// These menu labels are compared against the string MenuPopup returns, so the two must
        /// stay identical.
        /// </summary>
        private const string BUTTON_NEW_LIST = "Create New List";
        private const string BUTTON_IMPORT_LIST = "Import List";

        private MainPage mainPage;  // reference to the app's MainPage instance
        private bool firstLoad = true;
        private CardEditListView editListView;
        private CardScanView scanView;
        private CardDetailView detailView;


        /// <summary>
        /// Card list of the user list currently open in the editor. It is null until a list with an
        /// Id is opened, and it is reset to null when that list disappears from the service.
        /// </summary>
        private CardAssetDbList activeCardList;

        public CollectionView(MainPage parent)
        {
            mainPage = parent;

            InitializeComponent();

            // Child views are added after InitializeComponent, so they draw above the XAML
            // content. Their order (editor, scan, detail) makes the detail view topmost, which is
            // the order OnHardwareBack relies on.
            editListView = new CardEditListView(mainPage, this, this);
            mainLayout.Children.Add(editListView);
            editListView.IsVisible = false;
            // Spanning 4 rows and 2 columns lets each overlay cover the whole grid.
            Grid.SetRowSpan(editListView, 4);
            Grid.SetColumnSpan(editListView, 2);

            scanView = new CardScanView(mainPage, this, true);
            scanView.IsVisible = false;
            mainLayout.Children.Add(scanView);
            Grid.SetRowSpan(scanView, 4);
            Grid.SetColumnSpan(scanView, 2);

            detailView = new CardDetailView(mainPage);
            detailView.IsVisible = false;
            mainLayout.Children.Add(detailView);
            Grid.SetRowSpan(detailView, 4);
            Grid.SetColumnSpan(detailView, 2);
            buttonEllipsis.FAIcon = Garsania.UI.Controls.FontAwesomeLabel.FAEllipsisH;
            buttonEllipsis.Command = new Command(async () =>
            {
                await OnButtonEllipsisClick();
            });
            buttonCreateNewList.Text = Garsania.UI.Controls.FontAwesomeLabel.FAClipboard + " Create New List";
            buttonCreateNewList.LabelPadding = new Thickness(20, 0, 20, 0);
            buttonCreateNewList.Command = new Command(async () =>
            {
                await OnButtonNewListClick();
            });
        }

        public async Task OnAppearingAsync()
        {
            // Loading and subscribing happen only on the first appearance, so PropertyChanged is
            // never handled twice for one change.
            if (firstLoad)
            {
                firstLoad = false;
                await UserListService.Instance.LoadUserListsAsync();
                // Initialize data binding
                listviewUserLists.ItemsSource = UserListService.Instance.UserLists;
                UserListService.Instance.PropertyChanged += UserListService_PropertyChanged;
            }
            // Only visible overlays are told the view appeared, so hidden ones do not start work.
            if (editListView.IsVisible)
                await editListView.OnAppearingAsync();
            if (scanView.IsVisible)
                await scanView.OnAppearingAsync();
        }

        public async Task OnDisappearingAsync()
        {
            if (scanView.IsVisible)
                await scanView.OnDisappearingAsync();
        }

        public bool OnHardwareBack()
        {
            // detail view is top-most (so if it's visible, it should be the view hidden)
            bool bViewClosed = false;
            // Closes only the topmost visible overlay per back press. It returns false when none
            // is open, so the caller can handle back itself.
            if (detailView.IsVisible)
            {
                detailView.Hide();
                bViewClosed = true;
            }
            else if (scanView.IsVisible)
            {
                scanView.Hide();
                bViewClosed = true;
            }
            else if (editListView.IsVisible)
            {
                editListView.Hide();
                bViewClosed = true;
            }
            return bViewClosed;
        }

        public Task OnTabReselectedAsync()
        {
            // Reselecting the tab closes every overlay and returns to the list of lists.
            HideAllChildViews();
            return Task.CompletedTask;
        }

        private void UserListService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null property name conventionally means all properties changed, so it is
            // treated like a UserLists change.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(UserListService.UserLists))
            {
                listviewUserLists.ItemsSource = UserListService.Instance.UserLists;
                // If no list in the service matches the open list's id, the open list was deleted,
                // so overlays showing its cards are closed.
                if (activeCardList != null &&
                    UserListService.Instance.UserLists.FirstOrDefault(u => u.Model?.Id == activeCardList.UserListId) == null)
                {
                    // current user list deleted, hide the views using this card list
                    HideAllChildViews();
                    activeCardList = null;
                }
            }
        }

        private void HideAllChildViews()
        {
            if (detailView.IsVisible)
                detailView.Hide();
            if (scanView.IsVisible)
                scanView.Hide();
            if (editListView.IsVisible)
                editListView.Hide();
        }

        public async Task OnButtonEllipsisClick()
        {
            // The busy flag is set inside try and cleared in finally, so a failing popup still
            // releases it.
            if (mainPage.UIBusy)
                return;
            try
            {
                mainPage.UIBusy = true;

                // Open menu
                string selection = await MenuPopup.ShowMenu(new string[] { BUTTON_NEW_LIST, BUTTON_IMPORT_LIST }, false);
                if (selection == BUTTON_NEW_LIST)
                {
                    // This passes true because this method has already set UIBusy, and the called
                    // method's own guard would otherwise return at once.
                    await OnButtonNewListClick(true);
                }
                else if (selection == BUTTON_IMPORT_LIST)
                {
                    await OnButtonImportListClick(true);
                }
            }
            finally
            {
                mainPage.UIBusy = false;
            }
        }

        private async Task OnButtonNewListClick(bool safeToShowWhenBusy = false)
        {
            // The guard is skipped only when the caller already holds the busy flag, such as the
            // ellipsis menu.
            if (mainPage.UIBusy && !safeToShowWhenBusy)
                return;
            try
            {
                mainPage.UIBusy = true;

                // Present dialog to get list name
                UserList newlist = await UserListPopup.CreateNewList();
                // A null result means the dialog was cancelled, so nothing is opened or logged.
                if (newlist != null)
                {
                    // User clicked ok and authored a new user list
                    Analytics.LogEvent(Analytics.Event.CollectionListCreated);
                    await ShowEditListView(newlist);
                }
            }
            finally
            {
                mainPage.UIBusy = false;
            }
        }

        private async Task OnButtonImportListClick(bool safeToShowWhenBusy = false)
        {
            if (mainPage.UIBusy && !safeToShowWhenBusy)
                return;
            try
            {
                mainPage.UIBusy = true;

                // Present dialog to import a list
                ImportListPopup popup = new ImportListPopup();
                await popup.Show();
                // Show only presents the popup; awaiting PopupClosedTask waits until it is
                // dismissed before ImportedUserList is read.
                await popup.PopupClosedTask;
                if (popup.ImportedUserList != null)
                {
                    // User imported a user list
                    await ShowEditListView(popup.ImportedUserList);
                }
            }
            finally
            {
                mainPage.UIBusy = false;
            }
        }

        /// <summary>
        /// Only items that are UserListView with a non-null Model open the editor.
        /// </summary>
        private async void OnUserListSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Open the selected user list for editing
            if (e.SelectedItem is UserListView userlist)
            {
                if (userlist.Model != null)
                {
                    await ShowEditListView(userlist.Model);
                }
            }
        }

        public async Task ShowEditListView(UserList userlist)
        {
            // NOTE the passed userlist MUST be part of the UserListService! 
            if (scanView.IsVisible)
                scanView.Hide();
            if (detailView.IsVisible)
                detailView.Hide();
            // A null list, or one without an Id, is ignored, and activeCardList keeps its previous
            // value.
            if (userlist != null)
            {
                if (userlist.Id != null)
                {
                    activeCardList = CardAssetDbList.GetByUserListId(userlist.Id.Value);
                    Analytics.ScreenChange(Analytics.Screen.CollectionEdit);
                    await editListView.Show(activeCardList, userlist.Name);
                }
            }
        }

        public async Task ShowScanViewAsync()
        {
            if (detailView.IsVisible)
                detailView.Hide();
            // With no list open there is nothing to scan into, so the call does nothing.
            if (activeCardList != null)
            {
                Analytics.ScreenChange(Analytics.Screen.CollectionScan);
                await scanView.Show(activeCardList);
            }
        }

        public async Task OpenDetailViewAsync(CardAsset card)
        {
            await detailView.Show(card);
            // This waits for the user to close the detail view before checking the quantity. For
            // example, a card whose quantity was changed from 3 to 0 there is removed from the
            // open list, and nothing happens if no list is open.
            await detailView.DetailViewClosedTask;

            // remove card if it was quantity set to 0
            if (card.Quantity == 0)
                activeCardList?.Remove(card);
        }
    }
}
