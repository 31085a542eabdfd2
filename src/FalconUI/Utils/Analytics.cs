/*
 * Records app usage through a platform analytics handler resolved from the Xamarin.Forms
 * DependencyService on first use. Callers pick an Event, UserProperty or Screen value; the
 * member's name becomes the name sent, either through ToSnakeCase or through an override in
 * eventNameMap. The Log methods attach string and integer parameters before forwarding to
 * IAnalytics.LogEvent. Most of them also stamp the event's local time into LastEventOccurrence,
 * which the two conjoined-event methods read to decide whether a follow-up event came soon enough
 * to be logged. Onboarding success also depends on the page remembered by the latest
 * onboarding-shown call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Garsania;
using Garsania.UI.Platform.Firebase;
using Garsania.Utils.Extensions;
using FalconViewModel = FalconDB.ViewModel;
using FalconUI.UI;

namespace FalconUI.Utils {
    public static class Analytics {
        /// <summary>
        /// Member names reach the backend as event names through GetEventName, so renaming a member
        /// changes the name that is sent. UserLoggedIn and UserAccountCreated are the exceptions,
        /// because eventNameMap keys on the enum value.
        /// </summary>
        public enum Event : int {
            UserLoggedIn, UserAccountCreated, CardScanned,
            DatabaseDownloadStarted, DatabaseDownloadError, DatabaseDownloadComplete, DatabaseLoaded, DatabaseManualUpdateCheck, DatabaseUpdateSkipped,

            CardListCleared,
            CardListExportCollection, CardListExportTradeIn, CardListExportSellerInventory, CardListExportClipboard, CardListExportEmail, CardListExportFile, CardListExportOtherApp,
            CardListItemTapped, CardListLoaded,
            CardSwipeIncrement, CardSwipeIncrement4, CardSwipeDecrement, CardSwipeDelete,
            CardAddedManually, CardAlsoPurchased,

            WebGoBack, WebGoForward, WebAddedItemToCart, WebOrderComplete, 
            PushNotificationClicked, BackgroundUpdateChecked, BackgroundUpdateInitiated,

            CameraActivePaused, CameraActiveResumed, ScanPauseWithTimeBetweenLastAction, ScanUnpauseWithTimeBetweenLastAction,
            ScanViewListExpanded, ScanViewListContracted,
            CameraActivePausedListExpanded, CameraActiveResumedListContracted,
            
            CollectionListCreated, CollectionListCreatedFromScan, CollectionListImported, CollectionListRenamed, CollectionListDuplicated, CollectionListDeleted,

            UserLoginWebLinkClick, UserLogoutWebLinkClick, UserLoggedOut, 
            UserClickForgotPassword, UserClickCreateAccount,

            XamarinFormsLoaded, AppLoaded, AppLoadedWithDbDownload,
            TabChanged, ApiResponseTime,

            UserSentForgotPasswordLink,

            UserStartSellingClick,
            UserSellerAdminClick, UserSellerIssueClick,
            DetailShopClicked, DetailTradeInClicked, DetailSellClicked,
            SellPhotoAdded, SellPhotoDeleted,
            SellPublishClicked, SellListingPublished, SellListingPublishedCopyLink, SellListingPublishedViewListing,
            SellAskingUserSignIn, SellAskingSellerRegistration,
            SellAskingListingDetails,

            CardUserDataMigrationStarted, CardUserDataMigrationCompleted,

            ErrorReport,

            OnboardingShown, OnboardingSuccess, OnboardingTipsShown, OnboardingTipsNext,

            SortClicked, ListSortedByName, ListSortedByPriceHigh, ListSortedByPriceLow, ListSortedBySet, ListSortedReversed,

            SellLoginFromSellClick, SellSellerRegFromSellClick,
            SellAnItemClick, SellHamburgerClick, SellMenuDashboardClick, SellMenuTradeInClick, SellMenuSellResourcesClick, SellMenuTradeInResourcesClick, SellMenuSellerPortalClick,
            SellViewReadyToShip, SellViewActiveListings, SellItemScanned, SellItemSearched,
            SellItemSetSelection, SellItemSetConfirmed, SellItemLanguageConfirmed, SellItemPrintingConfirmed, SellItemConditionConfirmed,
            SellItemMarketplaceClicked, SellItemTradeInClicked,

            HelpBoxLinkClicked,

            SellItemSetChanged,
        }
        /// <summary>
        /// Each name becomes a stored property key through GetUserPropertyName. The three ListEntry
        /// members also serve as prefixes for the per-category keys built in
        /// SetEntryOptionsUserProperties.
        /// </summary>
        public enum UserProperty {
            TotalCardsInScanList, ScanVerificationLevel, SoundsOn, ShowAimingReticle, PricingProvider,
            ClipboardOutputFormat, EmailOutputFormat, EmailAsAttachment, FileOutputFormat, AppOutputFormat,
            ListEntryVariant, ListEntryLanguage, ListEntryCondition,
            UserSignedIn, SellerSignedIn, TotalCollections, DatabaseVersion,
        }
        /// <summary>
        /// Screen names are sent verbatim via ToString, both to ScreenChange and as the screen
        /// parameter of many events, so renaming a member changes the reported value.
        /// </summary>
        public enum Screen { 
            Unknown, 
            Onboarding, Shop, Scan, TradeIn, Account, Feedback, Settings, 
            ManualCardAdd, ListEntryOptions, Collection, You, CardDetailView, CollectionEdit, CollectionScan, CardListImport,
            UserSignIn, UserForgotPassword, UserRegistration, UserSignOut,
            SellerRegistration, SellerAdmin, SellPhotoListing, SellAddPhotos, SellPhotoDetail, SellListingPublished,
            Sell,
        }

        /// <summary>
        /// Resolves the platform IAnalytics implementation lazily and caches it once found. A null
        /// result is not cached, so the lookup repeats on each access until an implementation is
        /// registered.
        /// </summary>
        private static IAnalytics AnalyticsHandler {
            get {
                if (_analyticsHandler == null) {
                    _analyticsHandler = Xamarin.Forms.DependencyService.Get<IAnalytics>();
                }
                return _analyticsHandler;
            }
        }
        private static IAnalytics _analyticsHandler;

        /// <summary>
        /// Holds the local time each event was last logged by the methods that stamp it. A key
        /// appears only after that event's first stamped log, and each later log overwrites it.
        /// </summary>
        static ConcurrentDictionary<Event, DateTime> LastEventOccurrence = new ConcurrentDictionary<Event, DateTime>();
        /// <summary>
        /// Holds the page passed to the latest LogOnboardingShown. It is cleared after a matching
        /// success is logged, so each showing yields at most one success event.
        /// </summary>
        static string LastOnboardingHelpShown;

        /// <summary>
        /// The key is the member name converted by ToSnakeCase; SetEntryOptionsUserProperties
        /// appends a category suffix to this result.
        /// </summary>
        static string GetUserPropertyName(UserProperty userProperty) {
            return userProperty.ToString().ToSnakeCase();
        }

        /// <summary>
        /// Events listed here are sent under a fixed name instead of their converted member name;
        /// every other event falls back to ToSnakeCase.
        /// </summary>
        static Dictionary<Event, string> eventNameMap = new Dictionary<Event, string>{
            {Event.UserLoggedIn, "login" },
            {Event.UserAccountCreated, "sign_up"}
        };
        static string GetEventName(Event e) {
            if (eventNameMap.ContainsKey(e)) {
                return eventNameMap[e];
            } else {
                return e.ToString().ToSnakeCase();
            }
        }

        #region User Properties

        public static void ScreenChange(Screen screen) {
            AnalyticsHandler.ScreenChange(screen.ToString());
        }

        public static void SetUserProperty(UserProperty property, int val) {
            AnalyticsHandler.StoreProperty(GetUserPropertyName(property), val.ToString());
        }
        /// <summary>
        /// bool.ToString gives True or False, so lowering it stores true or false.
        /// </summary>
        public static void SetUserProperty(UserProperty property, bool val) {
            AnalyticsHandler.StoreProperty(GetUserPropertyName(property), val.ToString().ToLower());
        }
        public static void SetUserProperty(UserProperty property, string val) {
            AnalyticsHandler.StoreProperty(GetUserPropertyName(property), val);
        }

        /// <summary>
        /// Stores three properties per category, keyed by the ListEntryVariant, ListEntryLanguage
        /// and ListEntryCondition keys plus an underscore and the category's abbreviation. Their
        /// values are the names of the default variant, language and condition, looked up by id. An
        /// empty list stores nothing, and two entries for the same category store twice under the
        /// same keys.
        /// </summary>
        public static void SetEntryOptionsUserProperties(IList<FalconViewModel.CategoryEntryOptions> entryOptions) {
            foreach (var entOpts in entryOptions) {
                var categoryNameSuffix = "_" + FalconViewModel.Factory.CategoryUI.GetAbbreviation(entOpts.CategoryId);
                AnalyticsHandler.StoreProperty(GetUserPropertyName(UserProperty.ListEntryVariant) + categoryNameSuffix, FalconViewModel.Factory.VariantUI.Get(entOpts.DefaultVariantId).Name);
                AnalyticsHandler.StoreProperty(GetUserPropertyName(UserProperty.ListEntryLanguage) + categoryNameSuffix, FalconViewModel.Factory.LanguageUI.Get(entOpts.DefaultLanguageId).Name);
                AnalyticsHandler.StoreProperty(GetUserPropertyName(UserProperty.ListEntryCondition) + categoryNameSuffix, FalconViewModel.Factory.ConditionUI.Get(entOpts.DefaultConditionId).Name);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The timestamp is recorded after the handler call, so if the handler throws, the previous
        /// time stays in place.
        /// </summary>
        public static void LogEvent(Event e) {
            AnalyticsHandler.LogEvent(GetEventName(e));
            LastEventOccurrence[e] = DateTime.Now;
        }

        public static void LogDatabaseDownloadStartedEvent(bool isUpdateDownload) {
            // download_type is update when isUpdateDownload is true, otherwise initial.
            AnalyticsHandler.LogEvent(GetEventName(Event.DatabaseDownloadStarted), "download_type", isUpdateDownload ? "update" : "initial");
            LastEventOccurrence[Event.DatabaseDownloadStarted] = DateTime.Now;
        }

        public static void LogEventWithTiming(Event e, int timeSpentMs) {
            AnalyticsHandler.LogEvent(GetEventName(e), "time_spent_ms", timeSpentMs);
            LastEventOccurrence[e] = DateTime.Now;
        }

        public static void LogEventWithCount(Event e, int count) {
            AnalyticsHandler.LogEvent(GetEventName(e), "count", count);
            LastEventOccurrence[e] = DateTime.Now;
        }

        public static void LogEventWithScreen(Event e, Screen screen) {
            AnalyticsHandler.LogEvent(GetEventName(e), "screen", screen.ToString());
            LastEventOccurrence[e] = DateTime.Now;
        }

        public static void LogEventWithAPIEnvironment(Event e, string apiEnvironment) {
            // A null or empty environment is reported as production.
            if (string.IsNullOrEmpty(apiEnvironment)) {
                apiEnvironment = "production"; // default
            }

            AnalyticsHandler.LogEvent(GetEventName(e), "api_environment", apiEnvironment);
            LastEventOccurrence[e] = DateTime.Now;
        }

        public static void LogCardListLoadedEvent(int userListId, int cardListCount, int timeSpentMs) {
            // The string dictionary stays empty but is still passed, because the handler overload
            // used here takes both a string set and an integer set.
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            intParams.Add("card_list_id", userListId);
            intParams.Add("card_list_count", cardListCount);
            intParams.Add("time_spent_ms", timeSpentMs);

            AnalyticsHandler.LogEvent(GetEventName(Event.CardListLoaded), stringParams, intParams);
            LastEventOccurrence[Event.CardListLoaded] = DateTime.Now;
        }

        public static void LogCardScanEvent(Screen scanFromScreen, string cardName, string cardGame, long scanTime, bool isListExpanded = false) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("category_name", cardGame);
            stringParams.Add("screen", scanFromScreen.ToString());
            stringParams.Add("item_name", cardName);
            // The long scan time is cast to int, so only values within int range pass through
            // unchanged.
            intParams.Add("scan_time", (int)scanTime);
            // Flags are sent as integers: 1 for expanded, 0 otherwise.
            intParams.Add("is_list_expanded", isListExpanded ? 1 : 0);

            AnalyticsHandler.LogEvent(GetEventName(Event.CardScanned), stringParams, intParams);
            LastEventOccurrence[Event.CardScanned] = DateTime.Now;
        }

        public static void LogListImportEvent(string listName, long importTime, int rows, int errorRows) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("list_name", listName);
            // The import time is narrowed to int like scan_time; rows and error_rows are sent as
            // given.
            intParams.Add("import_time", (int)importTime);
            intParams.Add("rows", rows);
            intParams.Add("error_rows", errorRows);

            AnalyticsHandler.LogEvent(GetEventName(Event.CollectionListImported), stringParams, intParams);
            LastEventOccurrence[Event.CollectionListImported] = DateTime.Now;
        }

        /// <summary>
        /// Unlike the other parameterised Log methods, this one does not stamp LastEventOccurrence,
        /// so events logged through it are invisible to LogIfRecentConjoinedEvent.
        /// </summary>
        public static void LogCardEvent(Event e, Screen screen, string cardName, string cardGame) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("screen", screen.ToString());
            stringParams.Add("category_name", cardGame);
            stringParams.Add("item_name", cardName);

            AnalyticsHandler.LogEvent(GetEventName(e), stringParams, intParams);
        }

        /// <summary>
        /// Ids go in the integer set and the category and names go in the string set. The from_
        /// keys carry fromProductId and fromCardName, and the plain item_ keys carry the clicked
        /// pair.
        /// </summary>
        public static void LogCardAlsoPurchasedClick(string cardGame, int fromProductId, string fromCardName, int clickedProductId, string clickedCardName) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("category_name", cardGame);
            intParams.Add("from_item_id", fromProductId);
            stringParams.Add("from_item_name", fromCardName);
            intParams.Add("item_id", clickedProductId);
            stringParams.Add("item_name", clickedCardName);

            AnalyticsHandler.LogEvent(GetEventName(Event.CardAlsoPurchased), stringParams, intParams);
            LastEventOccurrence[Event.CardAlsoPurchased] = DateTime.Now;
        }

        /// <summary>
        /// Logs e with the elapsed milliseconds only when possibleRecentEvent has a recorded time
        /// younger than timeThresholdMs. For example, with the default 2000 threshold, a stamp 1500
        /// ms ago logs e with time_spent_ms 1500. A stamp 2500 ms ago, or no stamp at all, logs
        /// nothing.
        /// </summary>
        public static void LogIfRecentConjoinedEvent(Event e, Event possibleRecentEvent, int timeThresholdMs = 2000) {
            DateTime lastOccurrence;
            if (LastEventOccurrence.TryGetValue(possibleRecentEvent, out lastOccurrence)) {
                var msSinceLastOccurrence = (DateTime.Now - lastOccurrence).TotalMilliseconds;
                if (msSinceLastOccurrence < timeThresholdMs) {
                    // Going through LogEventWithTiming also stamps e itself, so e can in turn act
                    // as the recent event in another check.
                    LogEventWithTiming(e, (int)msSinceLastOccurrence);
                }
            }
        }

        /// <summary>
        /// The tab is sent by its enum name.
        /// </summary>
        public static void LogTabChanged(UI.MainView.ViewTab targetTab, int timeSpentMs) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("tab", targetTab.ToString());
            intParams.Add("time_spent_ms", timeSpentMs);

            AnalyticsHandler.LogEvent(GetEventName(Event.TabChanged), stringParams, intParams);
            LastEventOccurrence[Event.TabChanged] = DateTime.Now;
        }

        public static void LogApiEvent(string endpoint, int responseTimeMs) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("endpoint", endpoint);
            intParams.Add("time_spent_ms", responseTimeMs);
            // Integer division buckets the time down to a multiple of 50: 137 becomes 100, 149
            // becomes 100, and 150 stays 150.
            intParams.Add("time_spent_ms_rounded", (responseTimeMs / 50) * 50);

            AnalyticsHandler.LogEvent(GetEventName(Event.ApiResponseTime), stringParams, intParams);
            LastEventOccurrence[Event.ApiResponseTime] = DateTime.Now;
        }

        /// <summary>
        /// Reached only through LogSignInAnalyticsEvent; seller_sign_in is sent as 1 or 0.
        /// </summary>
        private static void LogUserSignInEvent(Screen screen, bool signedInAsSeller) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("screen", screen.ToString());
            intParams.Add("seller_sign_in", signedInAsSeller ? 1 : 0);

            AnalyticsHandler.LogEvent(GetEventName(Event.UserLoggedIn), stringParams, intParams);
            LastEventOccurrence[Event.UserLoggedIn] = DateTime.Now;
        }

        public static void LogCardUserDataMigrationCompleted(int listCount, int cardCount) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            intParams.Add("list_count", listCount);
            intParams.Add("card_count", cardCount);

            AnalyticsHandler.LogEvent(GetEventName(Event.CardUserDataMigrationCompleted), stringParams, intParams);
            LastEventOccurrence[Event.CardUserDataMigrationCompleted] = DateTime.Now;
        }

        /// <summary>
        /// Sends only the exception's runtime type name and message, with no stack trace. A null
        /// exception throws on GetType before anything is sent.
        /// </summary>
        public static void LogErrorReport(Exception exception) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("type", exception.GetType().ToString());
            stringParams.Add("message", exception.Message);
            
            AnalyticsHandler.LogEvent(GetEventName(Event.ErrorReport), stringParams, intParams);
            LastEventOccurrence[Event.ErrorReport] = DateTime.Now;
        }

        /// <summary>
        /// The login event is sent only when isSignedIn is true, but both sign-in user properties
        /// are updated on every call.
        /// </summary>
        public static void LogSignInAnalyticsEvent(Screen screen, bool isSignedIn, bool isLiveSeller) {
            if (isSignedIn) {
                LogUserSignInEvent(screen, isLiveSeller);
            }
            SetUserProperty(UserProperty.UserSignedIn, isSignedIn);
            SetUserProperty(UserProperty.SellerSignedIn, isLiveSeller);
        }

        /// <summary>
        /// Logs the logout event unconditionally, then stores whatever sign-in state the caller
        /// passes in.
        /// </summary>
        public static void LogSignOutAnalyticsEvent(Screen screen, bool isSignedIn, bool isLiveSeller) {
            LogEventWithScreen(Event.UserLoggedOut, screen);
            SetUserProperty(UserProperty.UserSignedIn, isSignedIn);
            SetUserProperty(UserProperty.SellerSignedIn, isLiveSeller);
        }

        public static void LogOnboardingShown(Screen screen, string onboardingPage) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("screen", screen.ToString());
            stringParams.Add("help_page", onboardingPage);
            
            AnalyticsHandler.LogEvent(GetEventName(Event.OnboardingShown), stringParams, intParams);
            LastEventOccurrence[Event.OnboardingShown] = DateTime.Now;
            // Remembered for LogOnboardingSuccessIfConjoined, which requires the same page.
            LastOnboardingHelpShown = onboardingPage;
        }

        public static void LogOnboardingSuccess(Screen screen, string onboardingPage) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("screen", screen.ToString());
            stringParams.Add("help_page", onboardingPage);
            
            AnalyticsHandler.LogEvent(GetEventName(Event.OnboardingSuccess), stringParams, intParams);
            LastEventOccurrence[Event.OnboardingSuccess] = DateTime.Now;
        }

        /// <summary>
        /// Logs success only if onboarding was shown less than 30 seconds ago and for this same
        /// page. For example, if page A was shown, a call for A 10 s later logs success and clears
        /// the page, so a repeat call logs nothing. A call for page B, or for A after 40 s, logs
        /// nothing and leaves A remembered.
        /// </summary>
        public static void LogOnboardingSuccessIfConjoined(Screen screen, string onboardingPage) {
            var timeThresholdMs = 30 * 1000;
            DateTime lastOccurrence;
            if (LastEventOccurrence.TryGetValue(Event.OnboardingShown, out lastOccurrence)) {
                if (DateTime.Now - lastOccurrence < TimeSpan.FromMilliseconds(timeThresholdMs)) {
                    if (LastOnboardingHelpShown == onboardingPage) {
                        LogOnboardingSuccess(screen, onboardingPage);
                        LastOnboardingHelpShown = null;
                    }
                }
            }
        }

        public static void LogOnboardingTipsShown(Screen screen, bool fromDoubleTap) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("screen", screen.ToString());
            // fromDoubleTap is sent under the from_camera_tap key as 1 or 0.
            intParams.Add("from_camera_tap", fromDoubleTap ? 1 : 0);
            
            AnalyticsHandler.LogEvent(GetEventName(Event.OnboardingTipsShown), stringParams, intParams);
            LastEventOccurrence[Event.OnboardingTipsShown] = DateTime.Now;
        }

        public static void LogOnboardingTipsNext(Screen screen, int fromTipIndex) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("screen", screen.ToString());
            intParams.Add("from_tip_index", fromTipIndex);

            AnalyticsHandler.LogEvent(GetEventName(Event.OnboardingTipsNext), stringParams, intParams);
            LastEventOccurrence[Event.OnboardingTipsNext] = DateTime.Now;
        }

        public static void LogHelpBoxLinkClick(string helpUrl) {
            var stringParams = new Dictionary<string, string>();
            var intParams = new Dictionary<string, int>();
            stringParams.Add("help_url", helpUrl);

            AnalyticsHandler.LogEvent(GetEventName(Event.HelpBoxLinkClicked), stringParams, intParams);
            LastEventOccurrence[Event.HelpBoxLinkClicked] = DateTime.Now;
        }

        #endregion
    }
}
