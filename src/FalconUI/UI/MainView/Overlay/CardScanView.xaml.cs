/*
 * Connects the camera scanner to a card summary list: each scanned product id becomes an entry in
 * the bound CardAssetDbList, and buttons open popups and menus for that list. The CardList setter
 * moves the TotalChanged subscription to the new list and refreshes the button state. Show binds
 * the list, resumes the camera on the main thread and then runs OnAppearingAsync, which loads an
 * unloaded list while the view is unbound from it. Handlers that open a popup check and set
 * mainPage.UIBusy and usually suspend the camera around it. coachHelper holds the one onboarding
 * prompt at a time, and each new prompt closes the previous one first.
 */
using FalconDB.Market;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.Camera;
using FalconUI.Services;
using FalconUI.UI.Popup;
using FalconUI.UI.Controls;
using FalconUI.Utils;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Garsania.UI;
using Garsania.UI.Controls;

namespace FalconUI.UI.MainView.Overlay
{
    public partial class CardScanView : ContentView
    {
        /// <summary>
        /// Used for error reports when a scanned product id yields no card.
        /// </summary>
        private static Logger Log = LogManager.GetCurrentClassLogger();

        // Injected dependencies
        private MainPage mainPage;
        private IDetailViewManager detailViewManager;

        /// <summary>
        /// True only while OnCardSelected awaits the detail view; CheckValueAddHelp shows no prompt
        /// while it is set.
        /// </summary>
        private bool detailViewIsOpen;
        /// <summary>
        /// Selects collection mode: a close button instead of the clear-list button, the camera
        /// suspended from construction, and the CollectionScan screen name in analytics.
        /// </summary>
        private bool isCollectionScanView;

        /// <summary>
        /// The onboarding prompt currently shown, or null; code that shows a new prompt closes this
        /// one first.
        /// </summary>
        private ScanCoach coachHelper;

        /// <summary>
        /// Backing field; assign through CardList so that the TotalChanged subscription follows the
        /// bound list.
        /// </summary>
        private CardAssetDbList _cardList;

        /// <summary>
        /// Time of the last appearance or list expand/contract; for example, expanding 3.2 seconds
        /// after appearing logs a timing of 3200 ms.
        /// </summary>
        private DateTime listExpandContractTime;

        /// <summary>
        /// Provider that the displayed prices were fetched with; OnAppearingAsync refetches when
        /// the setting no longer matches.
        /// </summary>
        private PricingProvider lastUpdatedPricingProvider = Settings.PricingProvider;

        /// <summary>
        /// Wires the button commands once; in collection mode the camera starts suspended and stays
        /// so until Show resumes it.
        /// </summary>
        public CardScanView(MainPage parent, IDetailViewManager detailManager, bool isInCollectionView)
        {
            mainPage = parent;
            detailViewManager = detailManager;
            isCollectionScanView = isInCollectionView;

            InitializeComponent();

            buttonSizeSwitch.FAIcon = FontAwesomeLabel.FAChevronUp;
            buttonEllipsis.FAIcon = FontAwesomeLabel.FAEllipsisH;
            buttonTips.FAIcon = FontAwesomeLabel.FAQuestionCircle;

            buttonEntryOptions.Command = new Command(async () => await OnButtonEntryOptionsClick());
            buttonSizeSwitch.Command = new Command(OnButtonSizeSwitchClick);
            buttonEllipsis.Command = new Command(async () => await OnButtonEllipsisClick());
            buttonTips.Command = new Command(async () => await OnButtonHelpClick());

            if (isCollectionScanView)
            {
                buttonClose.FAIcon = FontAwesomeLabel.FATimes;
                buttonClose.Command = new Command(async () => await this.Hide());

                buttonClearList.IsVisible = false;

                SuspendCamera();
            }
            else
            {
                buttonClose.IsVisible = false;

                buttonClearList.FAIcon = FontAwesomeLabel.FATrashAlt;
                // The lambda reads CardList when it is clicked, so it acts on whichever list is
                // bound at that moment.
                buttonClearList.Command = new Command(async () => await ExportPage.OnClearListClick(mainPage, CardList, false));
            }

            // Taps on the camera feed drive the double-tap tips gesture.
            scannerControl.CameraTapped += ScannerControl_CameraTapped;

            // Force redraw
            buttonEntryOptions.BorderWidth = 2;
        }

        /// <summary>
        /// Setting null is allowed: the old list is unsubscribed, and the handler call below then
        /// sees zero cards and disables the list buttons.
        /// </summary>
        public CardAssetDbList CardList
        {
            get { return _cardList; }
            set
            {
                if (_cardList != null)
                {
                    // Unsubscribing first means only the bound list can raise button updates on
                    // this view.
                    _cardList.TotalChanged -= OnCardListTotalChanged;
                }

                _cardList = value;
                cardSummaryList.CardList = _cardList;

                if (_cardList != null)
                {
                    _cardList.TotalChanged += OnCardListTotalChanged;
                }

                // Runs the handler directly so the button state matches the new list even though
                // no TotalChanged event has fired.
                OnCardListTotalChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Bind the View to the given CardList object.
        /// </summary>
        /// <param name="cardlist">Scanned/managed set of cards</param>
        public async System.Threading.Tasks.Task Show(CardAssetDbList cardlist)
        {
            CardList = cardlist;

            IsVisible = true;
            // The queued block may run after OnAppearingAsync has started, because the await below
            // does not wait for it.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (isCollectionScanView)
                {
                    buttonClose.Invalidate();
                }

                buttonEntryOptions.Invalidate();
                buttonSizeSwitch.Invalidate();
                buttonClearList.Invalidate();
                buttonEllipsis.Invalidate();

                scannerControl.IsVisible = true;
                ResumeCamera();
            });

            await OnAppearingAsync();
        }

        /// <summary>
        /// Calling it again while hidden does nothing; the returned task is already completed.
        /// </summary>
        public Task Hide()
        {
            if (IsVisible)
            {
                SuspendCamera();
                IsVisible = false;
            }

            return Task.CompletedTask;
        }

        #region OnAppearing/Disappearing

        public async Task OnAppearingAsync()
        {
            listExpandContractTime = DateTime.Now;

            // A width of 0 means the layout is not yet measured, so only a measured width under
            // 350 collapses the spacer column.
            if (layout.Width > 0 && layout.Width < 350)
            {
                buttonSpacerColumn.Width = new GridLength(0);
            }

            // The flag is cleared only after Show returns, so the first-scan prompt appears on at
            // most one appearance.
            if (Settings.ShowFirstScanOnboarding)
            {
                coachHelper = new ScanCoach(ScanCoach.Help.FirstScan);
                await coachHelper.Show();
                Settings.ShowFirstScanOnboarding = false;
            }

            // While the list is unbound, scans are dropped (OnProductScanned returns on a null
            // CardList) and the summary list shows no partial data; after re-binding, the load
            // time in whole milliseconds is logged and prices are fetched for the whole list.
            if (CardList != null && !CardList.IsLoaded)
            {
                var cardListTemp = CardList;
                CardList = null; // Unbind while loading

                Stopwatch timeSpent = new Stopwatch();
                timeSpent.Start();
                await cardListTemp.Load();
                timeSpent.Stop();

                CardList = cardListTemp; // Re-bind fully loaded data

                Analytics.LogCardListLoadedEvent(CardList.UserListId, CardList.Count, (int)timeSpent.Elapsed.TotalMilliseconds);

                PricingService.FetchPricesForCardList(CardList, true);
            }
            else if (lastUpdatedPricingProvider != Settings.PricingProvider)
            {
                // If the pricing provider has changed while the app was in the background,
                // the currently displayed cards might be from the wrong pricing provider.
                // If they are not cards are the wrong currency or don't show any price.
                lastUpdatedPricingProvider = Settings.PricingProvider;
                PricingService.FetchPricesForCardList(CardList, true);
            }
        }

        /// <summary>
        /// Closes any open onboarding prompt so it does not remain over another screen.
        /// </summary>
        public async Task OnDisappearingAsync()
        {
            if (coachHelper != null)
            {
                await coachHelper.Close(true);
                coachHelper = null;
            }
        }

        #endregion

        #region Scanner Control Events

        /// <summary>
        /// This is an async void event handler, so exceptions cannot reach the caller. A scan made
        /// while CardList is null (a list loading) is dropped, and it plays a single sound per scan
        /// event however many products were found.
        /// </summary>
        public async void OnProductScanned(object sender, ScanEventArgs e)
        {
            // determine actually added (EG. not if list is full) & get
            // the new total value to compare and determine whether feedback needed
            CardAsset addedCard = null;

            // Highest price among scanned cards already in the list; for example, existing entries
            // priced 0.5 and 3.0 leave 3.0 here.
            double priceForSound = 0.0;
            foreach (int productId in e.ProductsFound)
            {
                // Each id is loaded with the current entry options; the null check comes after the
                // await because the list can be unbound during the load.
                addedCard = await CardAssetBuilder.LoadFromPrinting(productId, Settings.ListEntryOptions);
                // A list that is loading is unbound (see OnAppearingAsync), so the scan has no list to go to.
                if (CardList == null) return;

                if (addedCard != null)
                {
                    // A returned reference equal to addedCard is treated as a new entry; any other
                    // reference is the existing entry it was merged into.
                    var card = CardList.AddOrIncrementCard(addedCard);

                    // Fetch the price of a newly added card, playing a sound if the
                    // result is valuable. Otherwise, use the price of the existing entry
                    if (card == addedCard)
                    {
                        // Not awaited: the loop continues, and the continuation plays a price
                        // sound whenever the quote arrives.
                        PricingService.FetchPriceForCard(card, true).ContinueWith(priceQuote =>
                        {
                            if ((priceQuote != null) && (priceQuote.Result != null))
                            {
                                Sound.PlayForPrice(priceQuote.Result.Price);
                            }
                        });
                    }
                    else
                    {
                        if (priceForSound < card.Price)
                        {
                            priceForSound = card.Price;
                        }
                    }

                    Analytics.LogCardScanEvent(isCollectionScanView ? Analytics.Screen.CollectionScan : Analytics.Screen.Scan,
                                               card.MelrorenName, card.Category.GameAbbreviation, e.CurrentFrameMs,
                                               IsListExpanded);
                }
                else
                {
                    // Report with the entry options for diagnosis
                    var errorParameters = new Dictionary<string, string> { { "productId", productId.ToString() } };
                    // Each entry option is added as JSON under keys entryOptions0, entryOptions1
                    // and so on.
                    var i = 0;
                    foreach (var entryOptions in Settings.ListEntryOptions)
                    {
                        errorParameters.Add($"entryOptions{i++}", JsonConvert.SerializeObject(entryOptions));
                    }

                    Garsania.Utils.Logging.ReportError(Log, "Null scanned card", errorParameters);
                }
            }

            // Feedback
            if (priceForSound > 0.0)
            {
                // Plays the sound for the highest price among the merged cards.
                Sound.PlayForPrice(priceForSound);
            }
            else
            {
                // Reached when no merged card had a positive price, including scans that only
                // added new cards or found nothing.
                Sound.Play(Sound.Effect.Scanned);
            }

            // Check if the first scan onboarding was showing and this scan was the event
            if ((coachHelper != null) && (coachHelper.ShowingHelp == ScanCoach.Help.FirstScan) && !coachHelper.PopupClosedTask.IsCompleted)
            {
                // Counts a direct success only while the first-scan prompt is still open;
                // otherwise the conjoined variant decides.
                Analytics.LogOnboardingSuccess(Analytics.Screen.Scan, ScanCoach.Help.FirstScan.ToString());
            }
            else
            {
                Analytics.LogOnboardingSuccessIfConjoined(Analytics.Screen.Scan, ScanCoach.Help.FirstScan.ToString());
            }

            // Similarly, assume scanning everything means the scan tips were
            // worthwhile
            Analytics.LogOnboardingSuccessIfConjoined(Analytics.Screen.Scan, ScanCoach.Help.Tips.ToString());

            // If ready/showing, show the first add screen after some first scans
            await CheckCardAddedHelp();
        }

        /// <summary>
        /// Raised by the bound list and also called by the CardList setter; a null list counts as
        /// zero cards, which disables and dims both list buttons.
        /// </summary>
        private async void OnCardListTotalChanged(object sender, EventArgs e)
        {
            if ((CardList?.TotalCards ?? 0) == 0)
            {
                buttonClearList.IsEnabled = false;
                buttonClearList.Opacity = 0.4;

                buttonEllipsis.IsEnabled = false;
                buttonEllipsis.Opacity = 0.4;
            }
            else
            {
                buttonClearList.IsEnabled = true;
                buttonClearList.Opacity = 1.0;

                buttonEllipsis.IsEnabled = true;
                buttonEllipsis.Opacity = 1.0;
            }

            // A change in the total may qualify the list for the valuable-card prompt.
            await CheckValueAddHelp();
        }

        /// <summary>
        /// The UIBusy guard stops a second popup while one is open; the finally block clears it and
        /// logs the screen change even if the popup throws.
        /// </summary>
        public async Task OnButtonEntryOptionsClick()
        {
            if (mainPage.UIBusy)
            {
                return;
            }

            try
            {
                mainPage.UIBusy = true;

                SuspendCamera();
                var entryOptionsPopup = new ListEntryOptionsPopup();
                await entryOptionsPopup.Show();
                await entryOptionsPopup.PopupClosedTask;
                ResumeCamera();
            }
            finally
            {
                Analytics.ScreenChange(isCollectionScanView ? Analytics.Screen.CollectionScan : Analytics.Screen.Scan);
                mainPage.UIBusy = false;
            }
        }

        /// <summary>
        /// Expanded state has no flag of its own; it is read from the camera aspect, where
        /// ResizeToFit means the list is expanded.
        /// </summary>
        private bool IsListExpanded => (scannerControl.Aspect == CameraAspect.ResizeToFit);

        /// <summary>
        /// Toggles between a fixed 160-unit list under a filling camera and an expanded list under
        /// a short fitted camera strip.
        /// </summary>
        public void OnButtonSizeSwitchClick()
        {
            // Close is not awaited, so the layout changes without waiting for the prompt's
            // animation.
            if (coachHelper != null)
            {
                // Not awaited - closes immediately
                coachHelper.Close(true);
            }

            DateTime toggleTime;
            if (IsListExpanded)
            {
                // Measure as time-taken from current expanded state back to camera state
                toggleTime = DateTime.Now;
                // Logs the time spent expanded, measured from the previous toggle or appearance.
                Analytics.LogEventWithTiming(Analytics.Event.CameraActiveResumedListContracted,
                                             (int)(toggleTime - listExpandContractTime).TotalMilliseconds);
                // Logs the conjoined event only if the camera-resumed event happened within the
                // last 2000 ms.
                Analytics.LogIfRecentConjoinedEvent(Analytics.Event.CameraActiveResumedListContracted,
                                                        Analytics.Event.CameraActiveResumed, 2000);
                listExpandContractTime = toggleTime;

                // Contracting gives the camera all remaining space and the list a fixed 160 units,
                // and restores the 44-unit tips row.
                cameraRemainingRow.Height = new GridLength(1, GridUnitType.Star);
                cardlistRow.Height = new GridLength(160);

                scannerControl.Aspect = CameraAspect.ResizeToFill;
                buttonTips.IsVisible = true;

                buttonTipsRow.Height = new GridLength(44);
                buttonSizeSwitch.FAIcon = FontAwesomeLabel.FAChevronUp;
            }
            else
            {
                // Measure as time-taken from current toggle-contracted state back
                // to camera state
                toggleTime = DateTime.Now;
                // Logs the time spent contracted before expanding.
                Analytics.LogEventWithTiming(Analytics.Event.CameraActivePausedListExpanded,
                                             (int)(toggleTime - listExpandContractTime).TotalMilliseconds);
                Analytics.LogIfRecentConjoinedEvent(Analytics.Event.CameraActivePausedListExpanded,
                                                        Analytics.Event.CameraActivePaused, 2000);
                listExpandContractTime = toggleTime;

                // Hide tips button in size calculations for the camera region
                buttonTips.IsVisible = false;
                // The tips row is zeroed before the sums below so it takes no part in the camera
                // height.
                buttonTipsRow.Height = new GridLength(0);

                // Remaining pixels
                double spacerHeight = buttonMoreSpacerRow.Height.Value + buttonCloseRow.Height.Value;
                double allSpacerHeight = buttonSpacerRow.Height.Value + buttonMiddleRow.Height.Value + spacerHeight;
                // For example, more-spacer 8 and close 44 give spacerHeight 52; adding spacer 8
                // and middle 44 gives 104, so the height is max(160 - 104, 88 - 52) = 56.
                cameraRemainingRow.Height = new GridLength(Math.Max(160.0 - allSpacerHeight, 88.0 - spacerHeight));
                cardlistRow.Height = new GridLength(1, GridUnitType.Star);

                scannerControl.Aspect = CameraAspect.ResizeToFit;
                buttonSizeSwitch.FAIcon = FontAwesomeLabel.FAChevronDown;
            }
        }

        /// <summary>
        /// Opens the export menu for the bound list; unlike the popups, no screen change is logged
        /// on return.
        /// </summary>
        public async Task OnButtonEllipsisClick()
        {
            if (mainPage.UIBusy)
            {
                return;
            }

            try
            {
                mainPage.UIBusy = true;

                SuspendCamera();
                await ExportPage.ShowMenu(mainPage, CardList, isCollectionScanView);
                ResumeCamera();
            }
            finally
            {
                mainPage.UIBusy = false;
            }
        }

        /// <summary>
        /// Lets the user add cards by search; the camera is suspended until the popup closes.
        /// </summary>
        private async void OnAddManuallyClicked(object sender, EventArgs e)
        {
            if (mainPage.UIBusy)
            {
                return;
            }

            try
            {
                mainPage.UIBusy = true;

                SuspendCamera();
                var cardSearchPopup = new CardSearchPopup(CardList);
                await cardSearchPopup.Show();
                await cardSearchPopup.PopupClosedTask;
                ResumeCamera();
            }
            finally
            {
                Analytics.ScreenChange(isCollectionScanView ? Analytics.Screen.CollectionScan : Analytics.Screen.Scan);
                mainPage.UIBusy = false;
            }

            // These run after the finally block has cleared UIBusy, which CheckValueAddHelp
            // requires before it can show a prompt.
            await CheckCardAddedHelp();
            await CheckValueAddHelp();
        }

        /// <summary>
        /// Shows the sort menu for the bound list; the camera keeps running during it.
        /// </summary>
        private async void OnSortClicked(object sender, EventArgs e)
        {
            if (mainPage.UIBusy)
            {
                return;
            }

            try
            {
                mainPage.UIBusy = true;

                // Record analytics, sorting is a feature desirable for list
                // entry, but the purpose of scanning is not to usually sort when
                // scanning, other than to scan multiple variants
                Analytics.LogEventWithScreen(Analytics.Event.SortClicked, isCollectionScanView ? Analytics.Screen.CollectionScan : Analytics.Screen.Scan);

                await ExportPage.ShowSortListMenu(mainPage, CardList);
            }
            finally
            {
                mainPage.UIBusy = false;
            }
        }

        /// <summary>
        /// Logs the tips as opened by the button rather than by tapping the camera, then starts at
        /// the first tip.
        /// </summary>
        private async Task OnButtonHelpClick()
        {
            Analytics.LogOnboardingTipsShown(Analytics.Screen.Scan, false);
            await ShowTip(tip: 0);
        }

        /// <summary>
        /// Shows the first-add prompt once, after any card is in the list, while the list is
        /// contracted; any open prompt is closed first.
        /// </summary>
        private async Task CheckCardAddedHelp()
        {
            int pageTotalCards = CardList?.TotalCards ?? 0;
            if (Settings.ShowFirstAddOnboarding && (pageTotalCards > 0) && !IsListExpanded)
            {
                if (coachHelper != null)
                {
                    // This closes the one onboarding showing (according to the other settings)
                    await coachHelper.Close(true);
                }

                coachHelper = new ScanCoach(ScanCoach.Help.FirstAdd);
                await coachHelper.Show();
                Settings.ShowFirstAddOnboarding = false;
            }
        }

        /// <summary>
        /// Shows the valuable-card prompt once, only when no other prompt is open, no detail view
        /// or popup is active, and the list is contracted.
        /// </summary>
        private async Task CheckValueAddHelp()
        {
            int pageTotalCards = CardList?.TotalCards ?? 0;
            if (Settings.ShowValueAddOnboarding && (pageTotalCards > 0) && !detailViewIsOpen && !mainPage.UIBusy && !IsListExpanded)
            {
                if ((coachHelper == null) || coachHelper.PopupClosedTask.IsCompleted)
                {
                    // The total check skips the loop for cheap lists; a total over the limit made
                    // only of cheaper cards shows no prompt.
                    if (CardList.TotalPrice >= ScanCoach.VALUABLE_CARD_LIMIT)
                    {
                        foreach (var card in CardList)
                        {
                            if (card.Price >= ScanCoach.VALUABLE_CARD_LIMIT)
                            {
                                coachHelper = new ScanCoach(ScanCoach.Help.ValuableAdd);
                                await coachHelper.Show();
                                Settings.ShowValueAddOnboarding = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MinValue means no earlier tap is pending, so the next tap only records its time.
        /// </summary>
        private DateTime lastCameraTap = DateTime.MinValue;

        /// <summary>
        /// Two taps within 5 seconds while the list is contracted open the tips; resetting to
        /// MinValue makes a third tap start a new pair.
        /// </summary>
        private async void ScannerControl_CameraTapped(object sender, EventArgs e)
        {
            var now = System.DateTime.UtcNow;

            // Quick double/triple tap check (5 seconds)
            if (((now - lastCameraTap) < TimeSpan.FromSeconds(5)) && !IsListExpanded)
            {
                lastCameraTap = DateTime.MinValue;

                // Show tips
                Analytics.LogOnboardingTipsShown(Analytics.Screen.Scan, true);
                await ShowTip(0);
            }
            else
            {
                lastCameraTap = now;
            }
        }

        /// <summary>
        /// Each tip's Next action shows the following tip through this method, which closes the
        /// current prompt; after the last of TIPS_COUNT tips it closes the prompt.
        /// </summary>
        private async Task ShowTip(int tip)
        {
            if (coachHelper != null)
            {
                // This closes the one we want to show too
                await coachHelper.Close(true);
                coachHelper = null;
            }

            coachHelper = new ScanCoach(ScanCoach.Help.Tips, tip);

            // Overriding the close command action
            coachHelper.NextAction = new Command(async () =>
            {
                // The lambda captures the tip index and reads coachHelper when run, so the close
                // below acts on the prompt shown at that moment.
                Analytics.LogOnboardingTipsNext(Analytics.Screen.Scan, tip);

                if ((tip + 1) < ScanCoach.TIPS_COUNT)
                {
                    // This closes the one we want to show too
                    await ShowTip(tip + 1);
                }
                else
                {
                    // Set IsDismissedDefault to disable future triggers
                    await coachHelper.Close(true);
                }
            });

            await coachHelper.Show();
        }

        /// <summary>
        /// Opens the detail view for a tapped list entry, pausing the camera and closing any prompt
        /// until the view is closed.
        /// </summary>
        public async void OnCardSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (mainPage.UIBusy)
            {
                // Blocking card changes while doing anything else, because the
                // ScanEx card features are being developed after the list UI, so
                // that concurrency of the list UI wasnt considered
                // Should be protected - card changes will pause, other potential
                // events are still guarded, only cards have concurrency issues
                return;
            }

            // A null item comes from the selection being cleared, not from a tap.
            CardAsset card = (CardAsset)e.SelectedItem;
            if (card == null)
            {
                // Focus change, not tap
                return;
            }

            Analytics.LogOnboardingSuccessIfConjoined(Analytics.Screen.Scan,
                                                            ScanCoach.Help.FirstAdd.ToString());
            Analytics.LogOnboardingSuccessIfConjoined(Analytics.Screen.Scan,
                                                            ScanCoach.Help.ValuableAdd.ToString());
            Analytics.LogCardEvent(Analytics.Event.CardListItemTapped,
                                   isCollectionScanView ? Analytics.Screen.CollectionScan : Analytics.Screen.Scan,
                                   card.MelrorenName,
                                   card.Category.GameAbbreviation);

            SuspendCamera();

            if (coachHelper != null)
            {
                await coachHelper.Close(withAnimation: true);
                coachHelper = null;
            }

            // Set across the awaited detail view so the value-add prompt cannot open over it.
            detailViewIsOpen = true;

            await detailViewManager.OpenDetailViewAsync(card);

            detailViewIsOpen = false;

            ResumeCamera();
        }

        /// <summary>
        /// Pauses capture on the scanner control; paired with ResumeCamera around popups and the
        /// detail view.
        /// </summary>
        private void SuspendCamera()
        {
            scannerControl.SuspendCaptureStatus();
        }

        /// <summary>
        /// Resumes capture on the scanner control after a popup, menu or detail view closes.
        /// </summary>
        private void ResumeCamera()
        {
            scannerControl.ResumeCaptureStatus();
        }

        #endregion
    }
}
