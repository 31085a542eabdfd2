using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FalconDB;
using Xamarin.Forms;
using Garsania.UI.Controls;
using Garsania.Services;
using Garsania.UI.Platform;
using FalconDB.Market;
using Xamarin.Essentials;
using FalconUI.Services;
using FalconUI.Utils;
using SolnoLin;
using System.Diagnostics;
using FalconEye;
using FalconS3;
using Garsania.Utils;
using NLog;
using FalconDB.ViewModel.Factory;
using Permissions = Garsania.UI.Platform.Permissions;

namespace FalconUI.UI
{
    /// <summary>
    /// An extremely simple page which downloads the SQLite database file and then loads the main AppPage
    /// This app page should always load quickly since the local version of the db will continue to work
    /// We'll always download in the background and the next launch if necessary
    /// </summary>
    public class AppLoaderPage : ContentPage
    {
        #region Data

        static Logger Log = LogManager.GetCurrentClassLogger();

        private FontAwesomeLabel progressIndicator;

        private ProgressBar progressBar;
        
        private Label loadingLabel;

        private StackLayout loadingStack;

        private bool thisIsFirstLoad = true;

        private bool isUpdatingDb;

        private int updateDbVersion;

        private Stopwatch appStartupTimer;

        #endregion

        #region Ctors
        
        /// <summary>
        /// doUpdateDb set to true means this is an update of an existing database to
        /// updateDbToVersion, not a cold start. A null stopwatch skips the startup timing log and
        /// the load-time event.
        /// </summary>
        public AppLoaderPage(bool doUpdateDb = false, int updateDbToVersion = 0, Stopwatch appStartupStopwatch = null)
        {
            appStartupTimer = appStartupStopwatch;
            if (appStartupTimer != null)
                Log.Debug($"AppLoaderPage constructor running after {appStartupTimer.ElapsedMilliseconds}ms.");
            
            isUpdatingDb = doUpdateDb;
            updateDbVersion = updateDbToVersion;
            
            var textColor = Color.White;

            var backgroundImage = new Image
            {
                Source = GetBackgroundImage(),
                Aspect = Aspect.AspectFill,
                IsOpaque = true,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };

            progressIndicator = new FontAwesomeLabel
            {
                AutomationId = "loaderProgressSpinner",
                Text = FontAwesomeLabel.FACircleONotch,
                TextColor = textColor,
                FontSize = 64,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                IsVisible = false
            };

            progressBar = new ProgressBar
            {
                AutomationId = "loaderProgressBar",
                IsVisible = false,
                Margin = new Thickness(2, 0, 2, 5),
            };

            loadingLabel = new Label
            {
                AutomationId = "loaderLabelStatus",
                Text = LoadingMessages.GetRandomLoadingString(),
                TextColor = textColor,
                Margin = new Thickness(0, 5, 0, 5),
                HorizontalTextAlignment = TextAlignment.Center
            };

            loadingStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                Children = {
                    progressIndicator,
                    loadingLabel,
                    progressBar
                },
                IsVisible = false
            };

            Grid grid = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };
            // The background spans both rows, and the loading stack sits in the lower half.
            grid.Children.Add(backgroundImage, 0, 0);
            Grid.SetRowSpan(backgroundImage, 2);

            grid.Children.Add(loadingStack, 0, 1);

            Content = grid;
        }

        #endregion

        #region Event Handlers

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            SafeArea.SetSafeInsetsFromPage(this);

            // OnAppearing can run more than once, for example after an alert or a return to this
            // page, so the load runs only once per page instance.
            if (thisIsFirstLoad)
            {
                thisIsFirstLoad = false;
                
                await BeginLoading();
            }
        }

        private async Task BeginLoading()
        {
            // Settings, sign-in and the database manager are set up only on a normal start; an
            // update pass expects them to be set up already.
            if (!isUpdatingDb)
            {
                // Load settings
                Settings.LoadSavedSettings();

                // Initialize the sign-in service
                SignInService.Initialize(new SignInSettings());

                DBManagerService.Initialize(DependencyService.Get<IAppInfo>(), DependencyService.Get<IDownloader>());
            }

            // Start up the animation on the loading icon
            Animation anim = new Animation(val => progressIndicator.Rotation = val, 0, 360, Easing.Linear);
            // The rate is 16 ms, the length is 2000 ms, and the finished callback returns true, so
            // the spin repeats until AbortAnimation is called after loading.
            progressIndicator.Animate("ProgressRotation", anim, 16, 2000, null, null, () => { return true; });
            
            bool downloadDB = false;
            int downloadDBVersion = 0;
            // With no local card database, the app must download one before it can run, whether or
            // not an update was asked for.
            if (!DB.Exists("falcon.sqlite"))
            {
                downloadDB = true;
                
                // Log this just on an absolute first-run (i.e. no DB) to set this user property and not as a repeat every single time we discover we need to update a user's DB.
                Analytics.SetUserProperty(Analytics.UserProperty.TotalCardsInScanList, 0);
                Analytics.SetUserProperty(Analytics.UserProperty.SoundsOn, Settings.PlaySounds);
                Analytics.SetUserProperty(Analytics.UserProperty.ShowAimingReticle, Settings.ShowAimingReticle);
                Analytics.SetUserProperty(Analytics.UserProperty.ScanVerificationLevel, Settings.BucketFillThreshold);
                Analytics.SetUserProperty(Analytics.UserProperty.PricingProvider, PricingUtils.GetSettingsValue(Settings.PricingProvider));
                Analytics.SetUserProperty(Analytics.UserProperty.ClipboardOutputFormat, SettingsUtils.GetOutputSettingsValue(Settings.ClipboardOutputFormat));
                Analytics.SetUserProperty(Analytics.UserProperty.EmailOutputFormat, SettingsUtils.GetOutputSettingsValue(Settings.EmailOutputFormat));
                Analytics.SetUserProperty(Analytics.UserProperty.EmailAsAttachment, Settings.EmailAsAttachment);
                Analytics.SetUserProperty(Analytics.UserProperty.FileOutputFormat, SettingsUtils.GetOutputSettingsValue(Settings.FileOutputFormat));
                Analytics.SetUserProperty(Analytics.UserProperty.AppOutputFormat, SettingsUtils.GetOutputSettingsValue(Settings.AppOutputFormat));

                // The notice appears only when no WiFi profile is active. The download goes ahead
                // whatever the user taps.
                if (!Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    await DisplayAlert("Card Database", "ElreFen needs to download the card database to continue.", "OK");
                }      

                loadingLabel.Text = "Downloading...";
                progressIndicator.IsVisible = true;
                loadingStack.IsVisible = true;
                progressBar.IsVisible = true;

                bool hasValidDbVersion = false;
                DBMeta dbMeta;
                // This loop keeps retrying until the metadata call returns a value; there is no
                // attempt limit, so a device with no network stays on the alert.
                while (!hasValidDbVersion)
                {
                    dbMeta = await DB.GetLatestVersionMeta(Settings.DatabaseCloudFront);
                    if (dbMeta == null)
                    {
                        // Log the error so we know what is going on then prompt the user to retry
                        loadingLabel.Text = "Unable to download data!";
                        progressIndicator.IsVisible = false;
                        Logging.ReportError(Log, "Unable to get database version at startup");
                        await DisplayAlert("Card Database Error", "Unable to get card database information!  Are you connected to the Internet?", "Retry");
                        continue;
                    }
                    else
                    {
                        IAppInfo appInfo = DependencyService.Get<IAppInfo>();
                        // If the newest database needs a newer app build, loading stops here. The
                        // spinner keeps its animation, and the main page is never set.
                        if (dbMeta.MinimumAppVersion > appInfo.AppBuildNumber)
                        {
                            loadingLabel.Text = "Please update the ElreFen app to continue.";
                            progressIndicator.IsVisible = false;
                            await DisplayAlert("Update Required", "The most recent card database requires a newer version of this app. Please update ElreFen from the store.", "OK");

                            return;
                        }

                        hasValidDbVersion = true;
                        downloadDBVersion = dbMeta.Version;
                    }
                }
            }
            else if (isUpdatingDb)
            {
                downloadDB = true;
                downloadDBVersion = updateDbVersion;
                
                loadingLabel.Text = "Downloading...";
                progressIndicator.IsVisible = true;
                loadingStack.IsVisible = true;
                progressBar.IsVisible = true;
            }

            progressIndicator.IsVisible = true;
            loadingStack.IsVisible = true;

            await Initialize(downloadDB, downloadDBVersion);

            // Stop the progress indicator spinning circle
            progressIndicator.AbortAnimation("ProgressRotation");

            // Now load the AppPage
            Application.Current.MainPage = MainPage.Create(Settings.MainViewTab);
            
            // Log how long it took to start the app...
            if (appStartupTimer != null)
            {
                appStartupTimer.Stop();
                Log.Debug($"AppLoaderPage Loading completed after {appStartupTimer.ElapsedMilliseconds}ms, Downloading DB included: {downloadDB}.");
                
                if (downloadDB)
                    Analytics.LogEventWithTiming(Analytics.Event.AppLoadedWithDbDownload, (int)appStartupTimer.ElapsedMilliseconds);
                else
                    Analytics.LogEventWithTiming(Analytics.Event.AppLoaded, (int)appStartupTimer.ElapsedMilliseconds);
            }
        }

        #endregion

        #region Methods

        private async Task Initialize(bool downloadDB, int downloadDBVersion)
        {
            // The result is set only when downloadDB is true; otherwise nobody awaits this task.
            var permissionsTaskComplete = new TaskCompletionSource<bool>();

            if (downloadDB)
            {
                // We can assume we'll need the camera (we might need to download the SQLite)
                IPermission permissions = DependencyService.Get<IPermission>();
                if (permissions.CanDo(Permissions.Camera))
                {
                    permissionsTaskComplete.SetResult(true);
                }
                else
                {
                    // The request names both the camera and the flashlight. It is not awaited
                    // here; the download runs while the prompt is on screen.
                    permissions.RequestPermission(
                        new Permissions[] { Permissions.Camera, Permissions.Flashlight },
                        "Camera access is required to scan cards.",
                        () => permissionsTaskComplete.SetResult(true),
                        () => permissionsTaskComplete.SetResult(true));
                }

                // Try to download the SQLite DB (Local file should still be okay so we don't really have to wait for this)
                // On the first run of the app, wait for the download if it takes a while
                bool downloadSuccess = false;
                // On a first run, a failed download shows a Retry alert and loops again with no
                // limit. During an update, a failure leaves the loop at once and the older local
                // file stays in use.
                while (!downloadSuccess)
                {
                    Log.Debug($"Downloading Falcon SQLite Database version {downloadDBVersion}...");

                    var timeSpent = new Stopwatch();
                    timeSpent.Start();
                    
                    Analytics.LogDatabaseDownloadStartedEvent(isUpdatingDb);

                    // Progress comes in as an integer percent; 45 becomes 0.45 on the bar. When it
                    // reaches 100, the label reads "Loading..." in place of a percentage.
                    downloadSuccess = await DB.DownloadDB(Settings.DatabaseCloudFront, downloadDBVersion, "falcon.sqlite", "download.sqlite", (label, percent) =>
                    {
                        // This happens on a background thread, update the UI on the main thread:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            progressBar.Progress = percent / 100.0;

                            if (percent < 100)
                            {
                                loadingLabel.Text = $"{label}... {percent}%";
                            }
                            else
                            {
                                loadingLabel.Text = "Loading...";
                            }
                        });
                    });
                    
                    timeSpent.Stop();
                    if (downloadSuccess)
                        Analytics.LogEventWithTiming(Analytics.Event.DatabaseDownloadComplete, (int)timeSpent.Elapsed.TotalMilliseconds);
                    else
                        Analytics.LogEvent(Analytics.Event.DatabaseDownloadError);

                    // Cannot update, might not have an active network.  Reset the UI back to how it was, this is a manual update at this point.
                    if (!downloadSuccess && isUpdatingDb)
                    {
                        // The alert is posted to the main thread and not awaited, so the loading
                        // continues behind it.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            loadingLabel.Text = $"Unable to update!";
                            progressIndicator.IsVisible = false;
                            await DisplayAlert("Card Database Error", "Unable to update to the latest card database!  Will revert to the older version.", "OK");
                        });

                        break;
                    }
                    // Alert if the database download was required but could not be downloaded since the app cannot function without it.
                    else if (!downloadSuccess && !isUpdatingDb)
                    {
                        Logging.ReportError(Log, "Failed to download database on app startup");
                        await DisplayAlert("Card Database Error", "Unable to download the card database!  Do you have a stable Internet connection?", "Retry");
                    }
                }
            }

            if (!isUpdatingDb)
            {
                // Initialize sounds
                Sound.Load();

                // Initialize cortex static class.  This creates the IPIO matrix thereby adding ~2-3 seconds to app loading
                try
                {
                    FalconEyeCortex.LoadCortex();
                }
                catch (Exception exc)
                {
                    Logging.ReportError(Log, exc, "Unable to load FalconEyeCortex!");
                    await DisplayAlert("Scanner Error", "Unable to load the card scanner.  Contact sales@support.example for assistance.", "OK");
                }

                Log.Debug($"Initializing ElreFen API");

                // Initialize MelrorenApiSettings
                MelrorenApi.Initialize("YOUR_MELROREN_API_ACCESS_KEY", "YOUR_MELROREN_API_SECRET_KEY", Settings.UserAuthKey, Settings.APIEnvironmentOverride, Settings.APIVersionOverride);
                SignInService.ApiHandler = new StaticSignInServiceApiHandler();

                // The metric name is trimmed in two steps. "catalog/products/1,2,3?x=1" loses its
                // query and becomes "catalog/products/1,2,3", and since that still holds a comma
                // it is cut back to the last slash, giving "catalog/products", so each argument
                // list does not count as a separate endpoint.
                MelrorenApi.Instance.ApiRequestCompleted += (sender, args) =>
                {
                    var endpoint = args.Endpoint;

                    // Chop off query parameters to improve metrics.
                    if (endpoint.Contains("?"))
                        endpoint = endpoint.Substring(0, endpoint.IndexOf('?'));

                    // Chop off endpoint arguments, all in one string endpoints confuse Analytics since each endpoint argument would seem to be unique; 
                    // i.e. catalog/products/283791,293829,3629028,1389283,2923
                    if (endpoint.Contains(","))
                        endpoint = endpoint.Substring(0, endpoint.LastIndexOf('/'));
                    
                    Analytics.LogApiEvent(endpoint, args.TimeSpentMs);
                };

                // The login is not awaited. Sign-in status is reported to analytics whenever it
                // completes, which may be after the main page is shown.
                SignInService.InitialLogin().ContinueWith(arg =>
                {
                    Analytics.SetUserProperty(Analytics.UserProperty.UserSignedIn, SignInService.IsSignedIn);
                    Analytics.SetUserProperty(Analytics.UserProperty.SellerSignedIn, SignInService.IsLiveSeller);
                });
            }

            Log.Debug($"Continuing with database initialization...");
            // Everything in this block runs only when no other load is already in progress; if
            // DB.AlreadyLoading is true, the page goes on with no reload of data, lookups or the
            // cortex matrix.
            if (!DB.AlreadyLoading)
            {
                var timeSpent = new Stopwatch();
                timeSpent.Start();
                
                // Check to see if there is a new database file waiting to be applied and apply it here...
                // We do the check here (before loading the db) so that we're always rotating, cycling and upgrading...
                if (DBManagerService.IsNewDatabaseReadyToApply())
                    DBManagerService.ApplyNewDatabase();
                
                // Load the cached database
                await DB.LoadAsync("falcon.sqlite");
                // The returned flag is kept until after the lookups and list options are loaded,
                // and the old scan list is moved over only at the end of this block.
                bool needsScanListMigration = await DB.LoadUserDataAsync("userdata.sqlite");

                // Create the default collection in case we have just created the UserData database.
                int? collectionCount = await UserListHelper.GetCollectionCount();
                // A null count is treated as "the user data tables do not exist yet", so they are
                // created; zero is a valid count and only updates the user property.
                if (collectionCount == null)
                {
                    await UserListHelper.CreateUserDataTablesAsync();
                }
                else
                {
                    Analytics.SetUserProperty(Analytics.UserProperty.TotalCollections, collectionCount.Value);
                }

                // Check for user data collections that got accidentally migrated to the CardData database
                // Relocate them to the UserData database so that everything is more predictably in the expected place
                int misplacedCount = await UserListHelper.CheckMisplacedUserData();
                if (misplacedCount > 0)
                {
                    Log.Debug($"Found {misplacedCount} misplaced UserData collections in the CardData database!");
                    Analytics.LogEvent(Analytics.Event.CardUserDataMigrationStarted);

                    int relocatedCount = await UserListHelper.MigrateMisplacedUserData();
                    Analytics.LogCardUserDataMigrationCompleted(misplacedCount, relocatedCount);
                }

                // Initialize loaded metadata
                await DBMetaUI.LoadAsync();
                Analytics.SetUserProperty(Analytics.UserProperty.DatabaseVersion, DBMetaUI.LoadedMetadata?.Version ?? 0);

                // Re-initialize the lookup handlers (in reading/loading mode)
                await CategoryUI.LoadAsync();
                await ConditionUI.LoadAsync();
                await LanguageUI.LoadAsync();
                await VariantUI.LoadAsync();
                await RarityUI.LoadAsync();
                await ExtendedDataUI.LoadAsync();

                // Initialize HashedPrintings matrix into cortex from the sqlite data
                await Utils.LoadHashedPrintings.LoadHashedPrintingsIntoCortexAsync(FalconEyeCortex.Instance, DB.SQLdb);

                // Initialize List output options
                Settings.LoadListEntryOptions();

                // Migrate user's card data if needed
                if (needsScanListMigration)
                {
                    Log.Debug($"Migrating old Scan list over to new UserData db.");
                    await UserListHelper.MigrateOldScanListData(await Settings.LoadCardList());
                }

                timeSpent.Stop();
                Analytics.LogEventWithTiming(Analytics.Event.DatabaseLoaded, (int)timeSpent.Elapsed.TotalMilliseconds);
            }

            if (downloadDB)
            {
                // Don't finish until the user interacts with the required permissions prompts.
                await permissionsTaskComplete.Task;
            }
        }

        #endregion

        #region Static Methods

        private static string GetBackgroundImage()
        {
            return "splash_bg";
        }

        #endregion
    }
}
