/*
 * Runs a five-tab main screen: the tab bar picks one of five views built once in the constructor,
 * SetView puts it in the mainView content area, and the view held in currentView gets the
 * appearing, disappearing, reselect and hardware back calls. Create wraps the page in a
 * NavigationPage whose bar text colour each tab sets. UIBusy is shared state: while it is true,
 * tab switches are ignored unless the caller passes safeToShowWhenBusy, and opening settings is
 * refused. When the page appears, and while it stays visible, it prompts about card database
 * updates and can replace the app's root page with a loader page to apply a downloaded database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using NLog;
using Garsania.Services;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FalconDB;
using FalconDB.ViewModel;
using FalconUI.UI.MainView;
using FalconUI.UI.Popup;
using FalconUI.Utils;
using FalconUI.ViewModel;

namespace FalconUI.UI
{
    public partial class MainPage : ContentPage
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set after the settings page is pushed, so the next OnAppearing knows it is a return from
        /// settings and can clear UIBusy and restore the status bar colour and analytics screen.
        /// </summary>
        bool wentToSettings = false;
        /// <summary>
        /// Null before the constructor's SetView and after HandleUpdate, which is why ShowMainView,
        /// OnDisappearing and OnBackButtonPressed check it first.
        /// </summary>
        IMainView currentView;

        /// <summary>
        /// Each view is created once and reused, so its state survives switching away and back.
        /// </summary>
        ShopView shopView;
        ScanView scanView;
        MainView.CollectionView collectionView;
        SellView sellView;
        YouView youView;
        
        /// <summary>
        /// Assigned by Create only after construction; until then SetStatusBarLightColor does
        /// nothing.
        /// </summary>
        NavigationPage parentNavigationPage;
        
        /// <summary>
        /// The constructor is private, so pages are made here. The page must exist before the
        /// NavigationPage that wraps it, so the back reference is set afterwards and the status bar
        /// colour is applied again, because the call made inside the constructor's SetView had no
        /// navigation page to change.
        /// </summary>
        public static NavigationPage Create(ViewTab initialView)
        {
            MainPage newMainPage = new MainPage(initialView);
            NavigationPage newParentNavigationPage = new NavigationPage(newMainPage);
            newMainPage.parentNavigationPage = newParentNavigationPage;
            newMainPage.UpdateStatusBarColorForView(initialView);
            return newParentNavigationPage;
        }

        public bool UIBusy { get; set; }
        bool checkForUpdates = true;  // only check the first time we're navigated to because that is the app initialization

        private MainPage(ViewTab initialView)
        {
            InitializeComponent();

            // Both lists hold the same five tabs in the same order, and the tab index is cast to
            // and from ViewTab, so position i in each list must match ViewTab value i.
            tabBar.ActiveTabs = new List<View>()
            {
                CreateTabButton("Shop", FontAwesomeLabel.FAStore, 0, "mainTabShopActive", true), 
                CreateTabButton("Scan", FontAwesomeLabel.FACameraAlt, 0, "mainTabScanActive", true), 
                CreateTabButton("Collection", FontAwesomeLabel.FABoxFull, 0, "mainTabCollectionActive", true), 
                CreateTabButton("Sell", FontAwesomeLabel.FAUsdCircle, 0, "mainTabSellActive", true), 
                CreateTabButton("You", FontAwesomeLabel.FAUserCircle, 0, "mainTabYouActive", true)
            };

            tabBar.InactiveTabs = new List<View>()
            {
                CreateTabButton("Shop", FontAwesomeLabel.FAStore, 0, "mainTabShopInactive", false),
                CreateTabButton("Scan", FontAwesomeLabel.FACameraAlt, 0, "mainTabScanInactive", false),
                CreateTabButton("Collection", FontAwesomeLabel.FABoxFull, 0, "mainTabCollectionInactive", false),
                CreateTabButton("Sell", FontAwesomeLabel.FAUsdCircle, 0, "mainTabSellInactive", false),
                CreateTabButton("You", FontAwesomeLabel.FAUserCircle, 0, "mainTabYouInactive", false)
            };
            
            tabBar.ActiveTab = (int)initialView;

            // The views must exist before SetView runs, since it assigns them to currentView and
            // the content area.
            shopView = new ShopView(this);
            scanView = new ScanView(this);
            collectionView = new MainView.CollectionView(this);
            sellView = new SellView(this);
            youView = new YouView(this);
            
            NavigationPage.SetHasNavigationBar(this, false);

            TestingSettingsPage.SetMainTabLabel(labelTestingSettings);

            UIBusy = false;
            // SetView is used rather than ShowMainView, so no OnAppearingAsync call and no tab
            // timing happen here; OnAppearing makes that call when the page is shown.
            SetView(initialView);
            // The shop's first page is loaded whatever the initial tab is.
            shopView.LoadInitialPage();
        }
        
        /// <summary>
        /// Builds an icon stacked over a caption; active buttons are white and inactive ones use
        /// the app's grey resource colour. The automation id keeps the active and inactive copies
        /// of a tab apart.
        /// </summary>
        View CreateTabButton(string text, string icon, int iconRotation, string automationId, bool active)
        {
            StackLayout stack = new StackLayout()
            {
                AutomationId = automationId,
                Orientation = StackOrientation.Vertical,
                Spacing = 0.0,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                Children =
                {
                    new FontAwesomeLabel()
                    {
                        Text = icon,
                        Rotation = iconRotation,
                        TextColor = active ? Color.White : (Color) App.Current.Resources["TCGgrey"],
                        FontSize = 20,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 2, 0, 0),
                    }, 
                    new Label()
                    {
                        Text = text,
                        TextColor = active ? Color.White : (Color) App.Current.Resources["TCGgrey"],
                        FontSize = 13,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,
                    }
                }
            };

            return stack;
        }
        
        /// <summary>
        /// The old view's OnDisappearingAsync is awaited before the switch. The timer then covers
        /// the tab bar update, SetView and the new view's OnAppearingAsync, so if that call takes
        /// 350 ms, 350 is logged.
        /// </summary>
        public async Task ShowMainView(ViewTab view, bool safeToShowWhenBusy=false)
        {
            if (UIBusy && !safeToShowWhenBusy)
                return;
            
            if (currentView != null)
                await currentView.OnDisappearingAsync();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            tabBar.ActiveTab = (int)view;
            SetView(view);
            
            await currentView.OnAppearingAsync();
            
            stopwatch.Stop();
            Analytics.LogTabChanged(view, (int)stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// The event carries the tab index, which is cast straight to ViewTab.
        /// </summary>
        async void OnTabChanged(object sender, EventArgs<int> e)
        {
            await ShowMainView((ViewTab)e.Value);
        }
        
        /// <summary>
        /// Passed to the current view with no UIBusy check.
        /// </summary>
        async void OnActiveTabReselected(object sender, EventArgs<int> e)
        {
            await currentView.OnTabReselectedAsync();
        }

        void SetView(ViewTab view)
        {
            // select the correct view and set the app state for handling back navigation
            switch (view)
            {
                case ViewTab.Shop:
                    currentView = shopView;
                    mainView.Content = shopView;
                    break;
                case ViewTab.Scan:
                    currentView = scanView;
                    mainView.Content = scanView;
                    break;
                case ViewTab.Collection:
                    currentView = collectionView;
                    mainView.Content = collectionView;
                    break;
                case ViewTab.Sell:
                    currentView = sellView;
                    mainView.Content = sellView;
                    break;
                case ViewTab.You:
                    currentView = youView;
                    mainView.Content = youView;
                    break;
            }
            
            // A ViewTab not in the switch leaves currentView and the content unchanged, but the
            // lines below still run for it.
            UpdateStatusBarColorForView(view);
            Settings.MainViewTab = view;

            SetAnalyticsScreen(view);
        }

        void SetAnalyticsScreen(ViewTab view)
        {
            switch (view)
            {
                case ViewTab.Shop:
                    Analytics.ScreenChange(Analytics.Screen.Shop);
                    break;
                case ViewTab.Scan:
                    Analytics.ScreenChange(Analytics.Screen.Scan);
                    break;
                case ViewTab.Collection:
                    Analytics.ScreenChange(Analytics.Screen.Collection);
                    break;
                case ViewTab.Sell:
                    Analytics.ScreenChange(Analytics.Screen.Sell);
                    break;
                case ViewTab.You:
                    Analytics.ScreenChange(Analytics.Screen.You);
                    break;
            }
        }

        /// <summary>
        /// Returns false and does nothing while busy. Otherwise UIBusy stays true until OnAppearing
        /// sees wentToSettings on the return.
        /// </summary>
        public async Task<bool> OpenSettingsAsync()
        {
            if (UIBusy)
                return false;

            UIBusy = true;
            
            Title = "Close";  // this sets the back arrow button at the top
            
            // The settings page uses dark status bar text.
            SetStatusBarLightColor(false);
            
            await Navigation.PushAsync(new SettingsPage(this));

            wentToSettings = true;

            return true;
        }

        /// <summary>
        /// The base call and the subscription run before the first await. The subscription is
        /// dropped again in OnDisappearing, so flags raised while the page is hidden reach this
        /// handler only if they are still pending when it is next checked.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            MessageService.OnFlagRaised += OnFlagRaised;
            
            Title = "ElreFen";
            
            await currentView.OnAppearingAsync();

            if (wentToSettings)
            {
                wentToSettings = false;
                UIBusy = false;
                UpdateStatusBarColorForView((ViewTab)tabBar.ActiveTab);
                SetAnalyticsScreen((ViewTab)tabBar.ActiveTab);
            }

            // Only on the first appearance, when the app has just started.
            if (checkForUpdates)
            {
                checkForUpdates = false;
                
                // A permission request raised before the page was shown is handled here, since no
                // handler was subscribed then.
                if (MessageService.PopFlag(MessageService.Events.UserPermissionRequredForDatabaseUpdate))
                {
                    // The alert is queued on the main thread, so OnAppearing goes on without
                    // waiting for the user's answer.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await DisplayAlert("Card Database", "A card database update is available! Download it in the background now?  If not, then it will be downloaded later when you're connected to Wi-Fi.", "Download", "Later"))
                            Services.DBManagerService.DatabaseUpdateCheck(true, true);
                        else
                            Analytics.LogEvent(Analytics.Event.DatabaseUpdateSkipped);
                    });
                }
                else
                {
                    // Without a prompt the check runs at once, with no explicit permission.
                    Services.DBManagerService.DatabaseUpdateCheck(false, true);
                }
            }

            // Checked on every appearance, not just the first, including the return from settings.
            if (Services.DBManagerService.IsNewDatabaseReadyToApply())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool updateAppNow = await DisplayAlert("Card Database", "A card database update is ready! Restart app to apply it now?", "Restart", "Later");
                    if (updateAppNow)
                        await HandleUpdate();
                    else
                        Analytics.LogEvent(Analytics.Event.DatabaseUpdateSkipped);
                });
            }
        }
        
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            
            MessageService.OnFlagRaised -= OnFlagRaised;
            
            if (currentView != null)
                await currentView.OnDisappearingAsync();
        }

        /// <summary>
        /// Handled is set right after the alert is queued, before the user answers it. Other event
        /// types are left unhandled.
        /// </summary>
        void OnFlagRaised(MessageService.Events eventType, MessageService.FlagRaisedEventArgs e)
        {
            switch (eventType)
            {
                case MessageService.Events.UserPermissionRequredForDatabaseUpdate:
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await DisplayAlert("Card Database", "A card database update is available! Download it in the background now?  If not, then it will be downloaded later when you're connected to Wi-Fi.", "Download", "Later"))
                            Services.DBManagerService.DatabaseUpdateCheck(true, true);
                        else
                            Analytics.LogEvent(Analytics.Event.DatabaseUpdateSkipped);
                    });
                    e.Handled = true;
                    break;
                case MessageService.Events.DatabaseUpdateReady:
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        bool updateAppNow = await DisplayAlert("Card Database", "A card database update is ready! Restart app to apply it now?", "Restart", "Later");
                        if (updateAppNow)
                            await HandleUpdate();
                        else
                            Analytics.LogEvent(Analytics.Event.DatabaseUpdateSkipped);
                    });
                    e.Handled = true;
                    break;
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            // True consumes the back press; false, including when there is no current view, leaves
            // it to the default handling.
            return currentView != null && currentView.OnHardwareBack();
        }

        /// <summary>
        /// Shop uses dark bar text and every other tab uses light text; a value not listed leaves
        /// the colour as it was.
        /// </summary>
        void UpdateStatusBarColorForView(ViewTab view)
        {
            // set status bar content color based on screen color scheme
            switch (view)
            {
                case ViewTab.Shop:
                    SetStatusBarLightColor(false);
                    break;
                case ViewTab.Scan:
                    SetStatusBarLightColor(true);
                    break;
                case ViewTab.Collection:
                    SetStatusBarLightColor(true);
                    break;
                case ViewTab.Sell:
                    SetStatusBarLightColor(true);
                    break;
                case ViewTab.You:
                    SetStatusBarLightColor(true);
                    break;
            }
        }

        /// <summary>
        /// true gives white text and false gives black.
        /// </summary>
        void SetStatusBarLightColor(bool light)
        {
            if (parentNavigationPage != null)
            {
                if (light)
                    parentNavigationPage.BarTextColor = Color.White;
                else
                    parentNavigationPage.BarTextColor = Color.Black;
            }
        }

        /// <summary>
        /// These entry points pass safeToShowWhenBusy, so they switch tabs even while UIBusy is
        /// set, and load content only after the target view has appeared.
        /// </summary>
        public async Task OpenNewListoForCard(CardAsset card)
        {
            await ShowMainView(ViewTab.Sell, safeToShowWhenBusy: true);
            await sellView.LoadNewListoForCard(card);
        }
        
        public async Task OpenShopForCard(CardAsset card)
        {
            await ShowMainView(ViewTab.Shop, safeToShowWhenBusy: true);
            // Not awaited, so this method returns while the shop search may still be running.
            shopView.ShowShopForProductId(card.PrintingId);  // let the shop handle the IsBusy state while it searches
        }

        public async Task OpenShopForListo(Listo listo)
        {
            await ShowMainView(ViewTab.Shop, safeToShowWhenBusy: true);
            await shopView.ShowShopForListo(listo);
        }

        public async Task OpenCollectionEditList(FalconDB.DataModel.UserList userlist)
        {
            await ShowMainView(ViewTab.Collection, safeToShowWhenBusy: true);
            await collectionView.ShowEditListView(userlist);
        }
        
        /// <summary>
        /// The steps run in order: block input, close popups, let the current view disappear, clear
        /// it, close the database, then replace the root page.
        /// </summary>
        async Task HandleUpdate()
        {
            UIBusy = true;  // don't let them do anything before restart
            
            // close any open popups and overlays
            await CloseablePopup.CloseAll();
            
            if (currentView != null)
                await currentView.OnDisappearingAsync();
            
            currentView = null;  // so HardwareBack doesn't do anything weird
            
            // The database is closed before the loader page is created as the new root page.
            DB.Close();
            Application.Current.MainPage = new AppLoaderPage(false, 0, null);
        }
    }
}
