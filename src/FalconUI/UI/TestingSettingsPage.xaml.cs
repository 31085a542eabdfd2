/*
 * Implements a testing screen that lets a tester point the app at other web, API and
 * database-distribution endpoints, see build, device, database and push-token details, and run
 * maintenance actions such as deleting databases or logs and sending test errors. The constructor
 * copies the saved Settings into the editors and lists every non-default value it checks as a
 * variant summary, while OnAppearing fills the read-only info cells each time the page is shown.
 * Preset buttons write fixed values into the editors and then call the matching Save method, which
 * is what stores them in Settings. OnDisappearing saves the URL and API editors again, so hand
 * edits are kept when the page closes. The static SetMainTabLabel reads the same Settings to show
 * a short environment banner on a label outside this page.
 */
using System;
using System.IO;
using System.Text;

using Xamarin.Forms;

using XLabs.Platform.Device;

using Firebase.Iid;

using NLog;

using Garsania.UI.Platform;
using Garsania.Utils;

using FalconDB;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;

using FalconUI.Utils;

namespace FalconUI.UI
{
    public partial class TestingSettingsPage : ContentPage
    {
        /// <summary>
        /// Class logger shared by the push-id copy command and the test error reports below.
        /// </summary>
        static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds a one-line summary of non-production endpoints for a label elsewhere, and hides
        /// the label when every checked value is the default. Segments are joined by five spaces.
        /// Example: web set to QA, environment override empty and version override a single space
        /// gives "QA Web", then five spaces, then "? API" from the default branch, then "
        /// Unversioned", so the result is "QA Web     ? API Unversioned".
        /// </summary>
        public static void SetMainTabLabel(Label labelTestingSettings)
        {
            // Both start at their "nothing to show" values, and each block below that finds a
            // non-default value sets visible.
            bool visible = false;
            string text = "";

            // The comparison is exact and ordinal, so a URL that differs only by case or a
            // trailing slash counts as non-default and ends up as "? Web".
            if (Settings.UrlShop != "https://www.cardshop.example/")
            {
                visible = true;
                switch (Settings.UrlShop)
                {
                    case "https://www.cardshop-qa.example/":
                        text = "QA Web";
                        break;
                    case "https://www.cardshop-stg.example/":
                        text = "STG Web";
                        break;
                    default:
                        text = "? Web";
                        break;
                }
            }
            // Either override on its own adds the API segment. IsNullOrEmpty treats a single space
            // as set, and that is how the unversioned preset is detected.
            if (!string.IsNullOrEmpty(Settings.APIEnvironmentOverride) || !string.IsNullOrEmpty(Settings.APIVersionOverride))
            {
                visible = true;
                // The separator is added only after an earlier segment, so the text never starts
                // with spaces.
                if (!string.IsNullOrEmpty(text))
                {
                    text += "     ";
                }
                switch (Settings.APIEnvironmentOverride)
                {
                    case "https://api.cardshop-qa.example":
                        text += "QA API";
                        break;
                    case "https://api.cardshop-stg.example":
                        text += "STG API";
                        break;
                    default:
                        // Unknown environments show their raw value. An empty environment with
                        // only a version override gives "? API".
                        text += "?" + Settings.APIEnvironmentOverride + " API";
                        break;
                }
                // A whitespace-only version, as stored by UseUnversionedAPIClicked, reads as
                // "Unversioned". Any other value is shown as typed.
                if (string.IsNullOrWhiteSpace(Settings.APIVersionOverride))
                {
                    text += " Unversioned";
                }
                else
                {
                    text += " " + Settings.APIVersionOverride;
                }
            }
            // The database distribution segment uses the same three-way naming as the variant list
            // in the constructor.
            if (Settings.DatabaseCloudFront != "https://falconnest.cardshop.example/")
            {
                visible = true;
                if (!string.IsNullOrEmpty(text))
                {
                    text += "     ";
                }
                if (Settings.DatabaseCloudFront == "https://falconnest-dev.cardshop.example/")
                {
                    text += "Dev DB";
                }
                else if (Settings.DatabaseCloudFront == "https://falconnest-stg.cardshop.example/")
                {
                    text += "Staging DB";
                }
                else
                {
                    text += "? DB";
                }
            }

            // Both properties are always assigned, so calling this again after a settings change
            // also clears stale text.
            labelTestingSettings.IsVisible = visible;
            labelTestingSettings.Text = text;
        }

        /// <summary>
        /// Only reads Settings here. Values reach Settings later through the Save methods, the
        /// presets or OnDisappearing.
        /// </summary>
        public TestingSettingsPage()
        {
            InitializeComponent();

            // initialize the setting values
            switchShowFPS.On = Settings.ShowFPS;

            // Editors show the saved values, so what the tester sees is exactly what is stored.
            editShopURL.Text = Settings.UrlShop;
            editAccountURL.Text = Settings.UrlAccount;
            editFeedbackURL.Text = Settings.UrlFeedback;
            editLoginURL.Text = Settings.UrlLogin;
            editLogoutURL.Text = Settings.UrlLogout;
            editSellerAdminURL.Text = Settings.UrlSellerAdmin;
            editStoreCreditURL.Text = Settings.UrlStoreCredit;
            editSellerOrdersURL.Text = Settings.UrlSellerOrders;
            editSellerInventoryURL.Text = Settings.UrlSellerInventory;

            editDatabaseCFDistro.Text = Settings.DatabaseCloudFront;

            editAPIEnvironment.Text = Settings.APIEnvironmentOverride;
            // The environment editor gets no hint. The version editor shows a sample version
            // string as its placeholder.
            editAPIEnvironment.Placeholder = "";

            editAPIVersion.Text = Settings.APIVersionOverride;
            editAPIVersion.Placeholder = "v1.39.0";

            // current variants
            try
            {
                // Any exception in this block, including a missing platform service, falls to the
                // catch below and replaces the whole summary.
                var appInfo = DependencyService.Get<IAppInfo>();

                // Collects one line per detected variant. An empty builder at the end means
                // nothing non-default was found.
                var builder = new StringBuilder();

                // variants: prototype build?
                if (appInfo.AppVersion.StartsWith("1.0.99", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The version prefix check ignores case.
                    builder.AppendLine("Prototype build!");
                }

                // variants: dev build (build numbers from build servers are 2 or greater)
                if (appInfo.AppBuildNumber <= 1)
                {
                    // The actual build number is included so the tester can see which local build
                    // is installed.
                    builder.AppendLine(string.Format("Dev build! (build={0})", appInfo.AppBuildNumber));
                }

                // variants: scan level
                if (Settings.BucketFillThreshold > 2)
                {
                    // Only values above 2 are listed, with the stored value shown.
                    builder.AppendLine(string.Format("Scan Level: {0}", Settings.BucketFillThreshold));
                }

                // variants: urls
                if (Settings.UrlShop != "https://www.cardshop.example/")
                {
                    // These checks compare against the same default strings that ResetURLsClicked
                    // and SaveAllURLs write.
                    builder.AppendLine("Non-default Shop URL!");
                }
                if (Settings.UrlAccount != "https://store.cardshop.example/myaccount/buylist/")
                {
                    builder.AppendLine("Non-default Account URL!");
                }
                if (Settings.UrlFeedback != "https://help.cardshop.example/hc/en-us/requests/new")
                {
                    builder.AppendLine("Non-default Feedback URL!");
                }
                if (Settings.UrlLogin != "https://www.cardshop.example/login")
                {
                    builder.AppendLine("Non-default Login URL!");
                }
                if (Settings.UrlLogout != "https://store.cardshop.example/home/logout")
                {
                    builder.AppendLine("Non-default Logout URL!");
                }
                if (Settings.UrlSellerAdmin != "https://store.cardshop.example/admin/")
                {
                    builder.AppendLine("Non-default Seller Admin URL!");
                }
                if (Settings.UrlSellerOrders != "https://store.cardshop.example/admin/orders/orderlist")
                {
                    builder.AppendLine("Non-default Seller Orders URL!");
                }
                if (Settings.UrlSellerInventory != "https://store.cardshop.example/admin/product/catalog")
                {
                    builder.AppendLine("Non-default Seller Inventory URL!");
                }

                // variants: API
                if (!string.IsNullOrEmpty(Settings.APIEnvironmentOverride))
                {
                    // The raw override is shown because any environment string may be stored.
                    builder.AppendLine("Non-default API: " + Settings.APIEnvironmentOverride);
                }
                // The outer test lets a whitespace-only version through, and the inner test then
                // labels it "Unversioned" instead of printing blanks.
                if (!string.IsNullOrEmpty(Settings.APIVersionOverride))
                {
                    if (string.IsNullOrWhiteSpace(Settings.APIVersionOverride))
                    {
                        builder.AppendLine("Non-default API version: Unversioned");
                    }
                    else
                    {
                        builder.AppendLine("Non-default API version: " + Settings.APIVersionOverride);
                    }
                }

                // variants: CF
                if (Settings.DatabaseCloudFront != "https://falconnest.cardshop.example/")
                {
                    // The two known distributions get short names. Any other value is printed as
                    // stored.
                    if (Settings.DatabaseCloudFront == "https://falconnest-dev.cardshop.example/")
                    {
                        builder.AppendLine("Non-default CF: DEV");
                    }
                    else if (Settings.DatabaseCloudFront == "https://falconnest-stg.cardshop.example/")
                    {
                        builder.AppendLine("Non-default CF: STAGING");
                    }
                    else
                    {
                        builder.AppendLine("Non-default CF: " + Settings.DatabaseCloudFront);
                    }
                }

                //
                // finalize
                //

                if (builder.Length == 0)
                {
                    // With no variants the text is black and the cell is shrunk to 30. The variant
                    // branch leaves the cell height unchanged so the multi-line list can show.
                    labelAppVariants.Text = "Current App Variants: none";
                    labelAppVariants.TextColor = Color.Black;
                    viewCellVariants.Height = 30;
                }
                else
                {
                    // Appending the builder uses its ToString. Each entry already ends in a
                    // newline from AppendLine.
                    labelAppVariants.Text = "Current App Variants:\n" + builder;
                    labelAppVariants.TextColor = Color.Red;
                }
            }
            catch
            {
                // Any partial summary is dropped, and a fixed error text is shown in a shrunk
                // cell.
                labelAppVariants.Text = "Error getting variants!";
                labelAppVariants.TextColor = Color.Red;
                viewCellVariants.Height = 30;
            }

            // variants push id
            var clipboard = DependencyService.Get<IClipboard>();
            // The clipboard service is looked up once here and captured by the command. Tapping
            // copies whatever Detail OnAppearing set, even an error text.
            cellPushId.Command = new Command(() =>
            {
                // copy to clipboard
                clipboard.CopyToClipboard(cellPushId.Detail);
                // log for copying
                Log.Info("FCM Id: " + cellPushId.Detail);
                // DisplayAlert is not awaited because the lambda is not async, so the handler
                // returns while the alert is still shown.
                DisplayAlert("Copied!", "Copied FCM Id to clipboard", "OK");
            });
        }

        /// <summary>
        /// Runs on each appearance. Every section has its own try, so one failing source does not
        /// block the others. The awaited network fetch comes last so the local cells fill first.
        /// </summary>
        protected override async void OnAppearing()
        {
            // app version
            try
            {
                var appInfo = DependencyService.Get<IAppInfo>();
                // If the service or its version is unavailable, the cell shows "Error fetching"
                // instead.
                cellAppVersion.Detail = appInfo.AppVersion;
            }
            catch
            {
                cellAppVersion.Detail = "Error fetching";
            }

            // database version
            try
            {
                // If the loaded metadata cannot be read, the catch writes the error text to the
                // version cell.
                cellDBVersion.Detail = DBMetaUI.LoadedMetadata.Version.ToString();
                cellDBMinimumAppVersion.Detail = DBMetaUI.LoadedMetadata.MinimumAppVersion.ToString();
            }
            catch
            {
                cellDBVersion.Detail = "Error fetching";
            }

            // device version
            try
            {
                // Device details come from the XLabs Android device object. Any failure is
                // reported in the manufacturer cell.
                var device = AndroidDevice.CurrentDevice;
                cellDeviceManufacturer.Detail = device.Manufacturer;
                cellDeviceName.Detail = device.Name;
                cellDeviceHardwareVersion.Detail = device.HardwareVersion;
                cellDeviceFirmwareVersion.Detail = device.FirmwareVersion;
            }
            catch
            {
                cellDeviceManufacturer.Detail = "Error fetching";
            }

            // Push Id
            try
            {
                // A null token shows an explicit message instead of a blank cell. An exception
                // shows "Error fetching".
                string pushId = FirebaseInstanceId.Instance.Token;
                cellPushId.Detail = pushId ?? "Error! null FCM Id!";
            }
            catch
            {
                cellPushId.Detail = "Error fetching";
            }

            // latest database version
            try
            {
                // Uses the distribution saved at the moment the page appears, so a preset chosen
                // on this page is reflected here only the next time the page appears.
                var latestMeta = await DB.GetLatestVersionMeta(Settings.DatabaseCloudFront);
                cellLatestDBVersion.Detail = latestMeta.Version.ToString();
            }
            catch
            {
                cellLatestDBVersion.Detail = "Error fetching";
            }
        }

        /// <summary>
        /// Saved immediately, unlike the URL and API editors, which wait for a save call.
        /// </summary>
        public void FPSToggled(object sender, ToggledEventArgs e)
        {
            Settings.ShowFPS = e.Value;
        }

        /// <summary>
        /// Appends the typed number of random cards to the scan list found by its fixed user-list
        /// id. The button is disabled while the cards load to block repeated taps.
        /// </summary>
        async void AddRandomCardsClicked(object sender, EventArgs e)
        {
            // get count; a blank or non-numeric entry adds nothing
            if (!int.TryParse(editAddRandomCards.Text, out int count))
                return;
            // prevent multiple-taps
            buttonAddRandomCards.IsEnabled = false;
            // get random cards
            var cards = await CardAssetBuilder.LoadRandom(count);
            // load the scan list
            var scanTabCardList = CardAssetDbList.GetByUserListId(UserListHelper.OLD_SCAN_LIST_ID);
            // ensure it's active for adding
            await scanTabCardList.Load();
            // add the cards
            foreach (var card in cards)
            {
                // Cards are added one by one. The alert then reports the list's resulting Count,
                // which includes cards that were already in the list.
                scanTabCardList.Add(card);
            }
            // enable button
            buttonAddRandomCards.IsEnabled = true;
            // done with alert
            await DisplayAlert("Card List", $"{count} random cards have been added to the Scan tab list, item count is now {scanTabCardList.Count}.\n\n" +
                "You will need to force quit the app for them to appear correctly.", "OK");
        }

        /// <summary>
        /// Each helper both fills its editors and saves them, so all three endpoint groups are
        /// stored before the alert shows.
        /// </summary>
        async void UseProdModeClicked(object sender, EventArgs e)
        {
            ResetURLsClicked(sender, e);
            ResetAPIClicked(sender, e);
            UseProdCFDBClicked(sender, e);
            await DisplayAlert("Production Mode", "URLs, API, CF, and S3 are set to PRODUCTION.\n\n" +
                "You will need to force quit and restart the app for this to work correctly.", "OK");
        }

        /// <summary>
        /// The QA preset uses the staging database distribution because no QA distribution preset
        /// is defined.
        /// </summary>
        async void UseQAAWSModeClicked(object sender, EventArgs e)
        {
            UseQAAWSURLsClicked(sender, e);
            UseQAAWSAPIClicked(sender, e);
            UseStagingCFDBClicked(sender, e);
            await DisplayAlert("QA Mode", "URLs and API set to QA.\n(S3 and CF set to staging)\n\n" +
                "You will need to force quit and restart the app for this to work correctly.", "OK");
        }
        /// <summary>
        /// Same flow as the QA preset, with STG URLs and API and the staging distribution.
        /// </summary>
        async void UseSTGAWSModeClicked(object sender, EventArgs e)
        {
            UseSTGAWSURLsClicked(sender, e);
            UseSTGAWSAPIClicked(sender, e);
            UseStagingCFDBClicked(sender, e);
            await DisplayAlert("STG Mode", "URLs, API, S3, and CF set to STG.\n\n" +
                "You will need to force quit and restart the app for this to work correctly.", "OK");
        }

        /// <summary>
        /// Writes production defaults into the editors, then saves. SaveAllURLs reads the editors,
        /// so the editors must be filled first.
        /// </summary>
        void ResetURLsClicked(object sender, EventArgs e)
        {
            editShopURL.Text = "https://www.cardshop.example/";
            editAccountURL.Text = "https://store.cardshop.example/myaccount/buylist/";
            editFeedbackURL.Text = "https://help.cardshop.example/hc/en-us/requests/new";
            editLoginURL.Text = "https://www.cardshop.example/login";
            editLogoutURL.Text = "https://store.cardshop.example/home/logout";
            editSellerAdminURL.Text = "https://store.cardshop.example/admin/";
            editStoreCreditURL.Text = "https://store.cardshop.example/myaccount/storecredit";
            editSellerOrdersURL.Text = "https://store.cardshop.example/admin/orders/orderlist";
            editSellerInventoryURL.Text = "https://store.cardshop.example/admin/product/catalog";
            SaveAllURLs(sender, e);
        }

        /// <summary>
        /// QA values go into the editors before SaveAllURLs stores them.
        /// </summary>
        void UseQAAWSURLsClicked(object sender, EventArgs e)
        {
            editShopURL.Text = "https://www.cardshop-qa.example/";
            editAccountURL.Text = "https://store.cardshop-qa.example/myaccount/buylist/";
            editFeedbackURL.Text = "https://store.cardshop-qa.example/feedback";
            editLoginURL.Text = "https://www.cardshop-qa.example/login";
            editLogoutURL.Text = "https://store.cardshop-qa.example/home/logout";
            editSellerAdminURL.Text = "https://store.cardshop-qa.example/admin/";
            editStoreCreditURL.Text = "https://store.cardshop-qa.example/myaccount/storecredit";
            editSellerOrdersURL.Text = "https://store.cardshop-qa.example/admin/orders/orderlist";
            editSellerInventoryURL.Text = "https://store.cardshop-qa.example/admin/product/catalog";
            SaveAllURLs(sender, e);
        }
        
        /// <summary>
        /// STG values go into the editors before SaveAllURLs stores them.
        /// </summary>
        void UseSTGAWSURLsClicked(object sender, EventArgs e)
        {
            editShopURL.Text = "https://www.cardshop-stg.example/";
            editAccountURL.Text = "https://store.cardshop-stg.example/myaccount/buylist/";
            editFeedbackURL.Text = "https://store.cardshop-stg.example/feedback";
            editLoginURL.Text = "https://www.cardshop-stg.example/login";
            editLogoutURL.Text = "https://store.cardshop-stg.example/home/logout";
            editSellerAdminURL.Text = "https://store.cardshop-stg.example/admin/";
            editStoreCreditURL.Text = "https://store.cardshop-stg.example/myaccount/storecredit";
            editSellerOrdersURL.Text = "https://store.cardshop-stg.example/admin/orders/orderlist";
            editSellerInventoryURL.Text = "https://store.cardshop-stg.example/admin/product/catalog";
            SaveAllURLs(sender, e);
        }

        /// <summary>
        /// Public because OnDisappearing and every URL preset use it. An empty or null editor falls
        /// back to its production default before saving. Whitespace is not treated as empty and is
        /// stored as typed.
        /// </summary>
        public void SaveAllURLs(object sender, EventArgs e)
        {
            // quality stops
            if (string.IsNullOrEmpty(editShopURL.Text))
            {
                editShopURL.Text = "https://www.cardshop.example/";
            }
            if (string.IsNullOrEmpty(editAccountURL.Text))
            {
                editAccountURL.Text = "https://store.cardshop.example/myaccount/buylist/";
            }
            if (string.IsNullOrEmpty(editFeedbackURL.Text))
            {
                editFeedbackURL.Text = "https://help.cardshop.example/hc/en-us/requests/new";
            }
            if (string.IsNullOrEmpty(editLoginURL.Text))
            {
                editLoginURL.Text = "https://www.cardshop.example/login";
            }
            if (string.IsNullOrEmpty(editLogoutURL.Text))
            {
                editLogoutURL.Text = "https://store.cardshop.example/home/logout";
            }
            if (string.IsNullOrEmpty(editSellerAdminURL.Text))
            {
                editSellerAdminURL.Text = "https://store.cardshop.example/admin/";
            }
            if (string.IsNullOrEmpty(editStoreCreditURL.Text))
            {
                editStoreCreditURL.Text = "https://store.cardshop.example/myaccount/storecredit";
            }
            if (string.IsNullOrEmpty(editSellerOrdersURL.Text))
            {
                editSellerOrdersURL.Text = "https://store.cardshop.example/admin/orders/orderlist";
            }
            if (string.IsNullOrEmpty(editSellerInventoryURL.Text))
            {
                editSellerInventoryURL.Text = "https://store.cardshop.example/admin/product/catalog";
            }

            // save 'em
            Settings.UrlShop = editShopURL.Text;
            // All nine editors are copied after the fallbacks, so no setting is stored empty from
            // here.
            Settings.UrlAccount = editAccountURL.Text;
            Settings.UrlFeedback = editFeedbackURL.Text;
            Settings.UrlLogin = editLoginURL.Text;
            Settings.UrlLogout = editLogoutURL.Text;
            Settings.UrlSellerAdmin = editSellerAdminURL.Text;
            Settings.UrlStoreCredit = editStoreCreditURL.Text;
            Settings.UrlSellerOrders = editSellerOrdersURL.Text;
            Settings.UrlSellerInventory = editSellerInventoryURL.Text;
        }

        /// <summary>
        /// Empty strings mean "no override". SetMainTabLabel and the variant list both treat them
        /// as default.
        /// </summary>
        void ResetAPIClicked(object sender, EventArgs e)
        {
            editAPIEnvironment.Text = "";
            editAPIVersion.Text = "";
            SaveAllAPI(sender, e);
        }

        /// <summary>
        /// Only the environment changes. Any saved version override is kept and saved again with
        /// it.
        /// </summary>
        void UseQAAWSAPIClicked(object sender, EventArgs e)
        {
            editAPIEnvironment.Text = "https://api.cardshop-qa.example";
            SaveAllAPI(sender, e);
        }

        /// <summary>
        /// Only the environment changes. Any saved version override is kept.
        /// </summary>
        void UseSTGAWSAPIClicked(object sender, EventArgs e)
        {
            editAPIEnvironment.Text = "https://api.cardshop-stg.example";
            SaveAllAPI(sender, e);
        }

        /// <summary>
        /// A single space is deliberately not empty, so it counts as an override, yet it is
        /// whitespace, so the labels read it as "Unversioned". An empty string would mean no
        /// override at all.
        /// </summary>
        void UseUnversionedAPIClicked(object sender, EventArgs e)
        {
            editAPIVersion.Text = " ";
            SaveAllAPI(sender, e);
        }

        /// <summary>
        /// Both values are stored as typed, without trimming or checks, so the single-space marker
        /// survives.
        /// </summary>
        public void SaveAllAPI(object sender, EventArgs e)
        {
            Settings.APIEnvironmentOverride = editAPIEnvironment.Text;
            Settings.APIVersionOverride = editAPIVersion.Text;
        }

        /// <summary>
        /// Saves the URL and API editors when the page closes. The database distribution editor is
        /// not saved here and is stored only through SaveDatabaseCFDistro and its presets.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SaveAllURLs(null, null);
            SaveAllAPI(null, null);
        }

        /// <summary>
        /// Only clears the flag. The page stays open until the user leaves it.
        /// </summary>
        async void HideTestingSettingsClicked(object sender, EventArgs e)
        {
            Settings.ShowTestingSettings = false;
            await DisplayAlert("Testing Settings", "Testing Settings have been reset and will not appear until called for.", "OK");
        }

        /// <summary>
        /// Sets the seven onboarding flags back to true so every onboarding screen shows again.
        /// </summary>
        async void ResetOnboardingClicked(object sender, EventArgs e)
        {
            Settings.ShowFirstScanOnboarding = true;
            Settings.ShowFirstAddOnboarding = true;
            Settings.ShowFirstDetailOnboarding = true;
            Settings.ShowValueAddOnboarding = true;
            Settings.ShowValueDetailOnboarding = true;
            Settings.ShowFirstScanToSellOnboarding = true;
            Settings.ShowFirstSellTabOnboarding = true;
            await DisplayAlert("Onboarding Settings", "Onboarding settings have been reset, all will appear again.", "OK");
        }

        /// <summary>
        /// The confirm dialog returns true only for "Delete". The database is closed before its
        /// file is deleted.
        /// </summary>
        async void DeleteDBClicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Delete DB", "You are going to erase the entire card database and it will have to be downloaded again!  Are you sure?", "Delete", "Cancel"))
            {
                DB.Close();
                DB.Delete("falcon.sqlite");
                await DisplayAlert("Deleted DB", "The database has been deleted.  You should force-quit the app now.", "OK");
            }
        }

        /// <summary>
        /// Uses the same close-then-delete order, but on the user data file that holds the card
        /// lists.
        /// </summary>
        async void DeleteUserDataDBClicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Delete User Data DB", "You are going to erase the entire user data database, including all stored card lists!  Are you sure?", "Delete", "Cancel"))
            {
                DB.Close();
                DB.Delete("userdata.sqlite");
                await DisplayAlert("Deleted User Data DB", "The user data database has been deleted.  You should force-quit the app now.", "OK");
            }
        }

        /// <summary>
        /// Replacing MainPage hands control to AppLoaderPage with the typed version. A blank or
        /// non-numeric entry does nothing, and leaves the database open.
        /// </summary>
        void DownloadDBClicked(object sender, EventArgs e)
        {
            // int.TryParse accepts a leading sign, so a negative number is also passed to the
            // loader page.
            if (!int.TryParse(editDatabaseVersion.Text, out int version))
                return;
            // tear down DB
            DB.Close();
            // load app loader page
            Application.Current.MainPage = new AppLoaderPage(
                true,
                version,
                null
            );
        }

        /// <summary>
        /// Fills the editor with the production distribution and saves it at once.
        /// </summary>
        void UseProdCFDBClicked(object sender, EventArgs e)
        {
            editDatabaseCFDistro.Text = "https://falconnest.cardshop.example/";
            SaveDatabaseCFDistro(sender, e);
        }
        /// <summary>
        /// Staging distribution, which is also used by both the QA and STG mode presets.
        /// </summary>
        void UseStagingCFDBClicked(object sender, EventArgs e)
        {
            editDatabaseCFDistro.Text = "https://falconnest-stg.cardshop.example/";
            SaveDatabaseCFDistro(sender, e);
        }
        /// <summary>
        /// Dev distribution preset. No mode preset uses it.
        /// </summary>
        void UseDevCFDBClicked(object sender, EventArgs e)
        {
            editDatabaseCFDistro.Text = "https://falconnest-dev.cardshop.example/";
            SaveDatabaseCFDistro(sender, e);
        }
        /// <summary>
        /// An empty editor falls back to the production distribution, so Settings never stores an
        /// empty distribution from here.
        /// </summary>
        void SaveDatabaseCFDistro(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(editDatabaseCFDistro.Text))
            {
                editDatabaseCFDistro.Text = "https://falconnest.cardshop.example/";
            }
            Settings.DatabaseCloudFront = editDatabaseCFDistro.Text;
        }

        /// <summary>
        /// Reads the whole debug.log from the personal folder into memory and puts it on the
        /// clipboard. A missing file only shows an alert.
        /// </summary>
        async void CopyDebugLogClicked(object sender, EventArgs e)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var debugLogPath = Path.Combine(documentsPath, "debug.log");
            if (File.Exists(debugLogPath))
            {
                var clipboard = DependencyService.Get<IClipboard>();
                var debugLogContents = File.ReadAllText(debugLogPath);
                clipboard.CopyToClipboard(debugLogContents);
                await DisplayAlert("Copy Log", "debug.log has been copied to the clipboard.", "OK");
            }
            else
            {
                await DisplayAlert("Copy Log", "Unable to copy debug.log: does not exist.", "OK");
            }
        }
        /// <summary>
        /// Same flow as the debug log copy, for error.log.
        /// </summary>
        async void CopyErrorLogClicked(object sender, EventArgs e)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var errorLogPath = Path.Combine(documentsPath, "error.log");
            if (File.Exists(errorLogPath))
            {
                var clipboard = DependencyService.Get<IClipboard>();
                var errorLogContents = File.ReadAllText(errorLogPath);
                clipboard.CopyToClipboard(errorLogContents);
                await DisplayAlert("Copy Log", "error.log has been copied to the clipboard.", "OK");
            }
            else
            {
                await DisplayAlert("Copy Log", "Unable to copy error.log: does not exist.", "OK");
            }
        }
        
        /// <summary>
        /// Deletes debug.log if it exists. Otherwise it only reports that the file is absent.
        /// </summary>
        async void DeleteDebugLogClicked(object sender, EventArgs e)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var debugLogPath = Path.Combine(documentsPath, "debug.log");
            if (File.Exists(debugLogPath))
            {
                File.Delete(debugLogPath);
                await DisplayAlert("Copy Log", "debug.log has been deleted.", "OK");
            }
            else
            {
                await DisplayAlert("Copy Log", "Unable to delete debug.log: does not exist.", "OK");
            }
        }
        /// <summary>
        /// Deletes error.log if it exists, using the same titles and flow as the debug log delete.
        /// </summary>
        async void DeleteErrorLogClicked(object sender, EventArgs e)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var errorLogPath = Path.Combine(documentsPath, "error.log");
            if (File.Exists(errorLogPath))
            {
                File.Delete(errorLogPath);
                await DisplayAlert("Copy Log", "error.log has been deleted.", "OK");
            }
            else
            {
                await DisplayAlert("Copy Log", "Unable to delete error.log: does not exist.", "OK");
            }
        }

        /// <summary>
        /// The exception is not caught here, so it leaves the event handler unhandled to test the
        /// app's crash path.
        /// </summary>
        void InduceCrashClicked(object sender, EventArgs e)
        {
            throw new Exception("This is a test crash generated for the app.");
        }

        /// <summary>
        /// Sends two reports: one built from a caught exception with a timestamped message, and one
        /// with a plain message and no exception.
        /// </summary>
        async void InduceErrorClicked(object sender, EventArgs e)
        {
            // send to crashes
            try
            {
                // Throwing and catching, instead of only creating the exception, gives the report
                // a real stack trace.
                throw new Exception("This is a test error report generated for the app.");
            }
            catch (Exception ex)
            {
                // The timestamp in the message makes each test report distinct.
                Logging.ReportError(Log, ex, $"Test error at {DateTime.Now}", null);
            }
            // send to analytics
            Logging.ReportError(Log, "This is a test generic error generated for the app.", null);
            // done
            await DisplayAlert("Send Error", "Two error reports have successfully been sent to App Center!", "OK");
        }
    }
}
