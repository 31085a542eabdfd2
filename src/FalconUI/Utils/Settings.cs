/*
 * Keeps the app's user preferences in static fields and mirrors each one in the platform key-value
 * store reached through CrossSettings.Current. LoadSavedSettings reads every key, with a default,
 * into the fields, and pushes two of them into CortexSettings. Each public property setter updates
 * the field and then writes the store at once, while getters read only memory. LoadSavedSettings
 * must therefore run before the properties are read; until it does, getters return the field
 * initializers and every URL and string field is still null. The class also stores a scanned card
 * list as a delimited string and rebuilds it asynchronously, and it loads and saves category entry
 * options through a helper that also reports them to analytics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FalconDB.Market;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using Garsania.Utils;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using FalconEye;
using FalconUI.UI;
using NLog;

namespace FalconUI.Utils
{
    /// <summary>
    /// All state is static, so one copy is shared by the whole process, and any property write is
    /// seen everywhere at once.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Used only by the catch blocks in LoadCardList and LoadListEntryOptions to report
        /// failures.
        /// </summary>
        static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Output format chosen for each export destination. Values are stored as strings through
        /// SettingsUtils, not as the enum itself.
        /// </summary>
        public enum Output
        {
            PlainText,
            CSV
        }

        /// <summary>
        /// These strings are the names under which values persist on the device. Changing one
        /// orphans what users already saved, and the next load falls back to the default. Each key
        /// must be unique, because two properties sharing a key would overwrite each other's stored
        /// value.
        /// </summary>
        const string KEY_BUCKETFILLTHRESHOLD = "bucket_fill_threshold";
        const string KEY_SLEEVECOMPENSATIONENABLED = "sleeve_compensation_enabled";
        const string KEY_EMAIL_AS_ATTACHMENT = "email_as_attachment";
        const string KEY_PRICING_PROVIDER = "pricing_provider";
        const string KEY_CLIPBOARD_OUTPUT = "clipboard_output";
        const string KEY_EMAIL_OUTPUT = "email_output";
        const string KEY_FILE_OUTPUT = "file_output";
        const string KEY_APP_OUTPUT = "app_output";
		const string KEY_PLAY_SOUNDS = "play_sounds";
		const string KEY_ExportTextSummary = "export_text_summary";
		const string KEY_ExportTextQuantity = "export_text_quantity";
		const string KEY_ExportTextSetCode = "export_text_set_code";
		const string KEY_ExportTextCondition = "export_text_condition";
		const string KEY_ExportTextLanguage = "export_text_language";
		const string KEY_ExportTextVariant = "export_text_variant";
		const string KEY_ExportTextPrice = "export_text_price";

        const string KEY_ExportCSVCount = "export_csv_count";
		const string KEY_ExportCSVName = "export_csv_name";
		const string KEY_ExportCSVSimpleName = "export_csv_simple_name";
		const string KEY_ExportCSVEdition = "export_csv_edition";
		const string KEY_ExportCSVCardNumber = "export_csv_card_number";
		const string KEY_ExportCSVSetCode = "export_csv_set_code";
		const string KEY_ExportCSVGathererID = "export_csv_gatherer_id";
		const string KEY_ExportCSVCondition = "export_csv_condition";
		const string KEY_ExportCSVLanguage = "export_csv_language";
		const string KEY_ExportCSVVariant = "export_csv_variant";
		const string KEY_ExportCSVRarity = "export_csv_rarity";
		const string KEY_ExportCSVProductID = "export_csv_product_id";
		const string KEY_ExportCSVSKU = "export_csv_sku";
		const string KEY_ExportCSVPrice = "export_csv_price";
		const string KEY_ExportCSVPriceEach = "export_csv_price_each";

        const string KEY_UrlShop = "url_shop";
        const string KEY_UrlTradeIn = "url_trade_in";
        const string KEY_UrlAccount = "url_account";
        const string KEY_UrlFeedback = "url_feedback";
        const string KEY_UrlLogin = "url_login";
        const string KEY_UrlLogout = "url_logout";
        const string KEY_UrlSellerAdmin = "url_seller_admin";
        const string KEY_UrlStoreCredit = "url_store_credit";
        const string KEY_UrlSellerOrders = "url_seller_orders";
        const string KEY_UrlSellerInventory = "url_seller_inventory";
        
        const string KEY_SAVED_CARD_LIST = "saved_card_list";
        const string KEY_CATEGORY_ENTRY_OPTIONS = "entry_options";

        const string KEY_ShowTestingSettings = "show_testing_settings";
        const string KEY_ShowFPS = "show_fps";

        const string KEY_DatabaseS3Bucket = "database_bucket";
        const string KEY_DatabaseCloudFront = "database_cloundfront";

        const string KEY_APIEnvironmentOverride = "api_environment_override";
        const string KEY_APIVersionOverride = "api_version_override";

        const string KEY_ShowAimingReticle = "show_aiming_reticle";

        const string KEY_MainViewTab = "main_view_tab";

        const string KEY_LatestDBVersion = "latest_db_version";

        const string KEY_AutoUpdatePreference = "auto_update_preference";

        const string KEY_UserAuthKey = "user_auth_key";
        const string KEY_SignInUsername = "sign_in_username";

        const string KEY_ShowFirstScanOnboarding = "show_first_scan_onboarding";
        const string KEY_ShowFirstAddOnboarding = "show_first_add_onboarding";
        const string KEY_ShowFirstDetailOnboarding = "show_first_detail_onboarding";
        const string KEY_ShowValueAddOnboarding = "show_value_add_onboarding";
        const string KEY_ShowValueDetailOnboarding = "show_value_detail_onboarding";
        const string KEY_ShowFirstScanToSellOnboarding = "show_first_sts_onboarding";
        const string KEY_ShowFirstSellTabOnboarding = "show_first_selltab_onboarding";
        const string KEY_ShowMenuTradeInOnboarding = "show_menu_trade_in_onboarding";

        /// <summary>
        /// Fallback URLs used by LoadSavedSettings when nothing is stored under a URL key. They are
        /// public so other code can restore a default by assigning it back through the matching
        /// property.
        /// </summary>
        public const string DEFAULT_SHOP_URL = "https://www.elrefen.com/";
        public const string DEFAULT_TRADE_IN_URL = "https://store.elrefen.com/buylist";
        public const string DEFAULT_ACCOUNT_URL = "https://store.elrefen.com/myaccount/buylist/";
        public const string DEFAULT_FEEDBACK_URL = "https://help.elrefen.com/hc/en-us/requests/new";
        public const string DEFAULT_LOGIN_URL = "https://www.elrefen.com/login";
        public const string DEFAULT_LOGOUT_URL = "https://store.elrefen.com/home/logout";
        public const string DEFAULT_SELLER_ADMIN_URL = "https://store.elrefen.com/admin/";
        public const string DEFAULT_STORE_CREDIT_URL = "https://store.elrefen.com/myaccount/storecredit";
        public const string DEFAULT_SELLER_ORDERS_URL = "https://store.elrefen.com/admin/orders/orderlist";
        public const string DEFAULT_SELLER_INVENTORY_URL = "https://store.elrefen.com/admin/product/catalog";
        public const string MISSING_PRODUCT_IMAGE_URL = "https://elrefen-cdn.elrefen.com/product/image-missing_in_1000x1000.jpg";
        public const string PRIVACY_POLICY_URL = "https://help.elrefen.com/hc/en-us/articles/11736500567959";
        public const string DELETE_ACCOUNT_URL = "https://form.jotform.com/81344153385153";

        /// <summary>
        /// Used when the stored main tab name is missing or cannot be parsed back into a ViewTab.
        /// </summary>
        const UI.MainView.ViewTab DEFAULT_MAIN_VIEW = UI.MainView.ViewTab.Scan;

        /// <summary>
        /// These initializers only hold until LoadSavedSettings runs, which then replaces every
        /// field with the stored value or its own default. A few differ from the load defaults:
        /// exportCSVPrice and exportCSVPriceEach start true but load as false, and
        /// showAimingReticle starts false but loads as true. Reads taken before and after loading
        /// can therefore disagree even when nothing has been stored.
        /// </summary>
        static bool emailAsAttachment = false;
        static PricingProvider pricingProvider = PricingProvider.ElreFenMarketSpecific;
        static Output clipboardOutput = Output.PlainText;
        static Output emailOutput = Output.PlainText;
        static Output fileOutput = Output.CSV;
        static Output appOutput = Output.PlainText;
		static bool playSounds = true;
		static bool exportTextSummary = true;
		static bool exportTextQuantity = true;
		static bool exportTextSetCode = true;
		static bool exportTextCondition = false;
		static bool exportTextLanguage = false;
		static bool exportTextVariant = false;
		static bool exportTextPrice = false;

		static bool exportCSVCount = true;
		static bool exportCSVName = true;
		static bool exportCSVSimpleName = true;
		static bool exportCSVEdition = true;
		static bool exportCSVCardNumber = true;
		static bool exportCSVSetCode = true;
		static bool exportCSVGathererID = false;
		static bool exportCSVCondition = true;
		static bool exportCSVLanguage = true;
		static bool exportCSVVariant = true;
		static bool exportCSVRarity = true;
		static bool exportCSVProductID = true;
		static bool exportCSVSKU = true;
		static bool exportCSVPrice = true;
		static bool exportCSVPriceEach = true;

        static bool showTestingSettings = false;
        static bool showFPS = false;

        /// <summary>
        /// Null until LoadSavedSettings assigns them, either from the store or from the DEFAULT_*
        /// constants above.
        /// </summary>
        static string urlShop;
        static string urlTradeIn;
        static string urlAccount;
        static string urlFeedback;
        static string urlLogin;
        static string urlLogout;
        static string urlSellerAdmin;
        static string urlStoreCredit;
        static string urlSellerOrders;
        static string urlSellerInventory;
        /// <summary>
        /// Loads as null when nothing is stored, unlike databaseCloudFront, which has a non-null
        /// fallback.
        /// </summary>
        static string databaseS3Bucket;
        static string databaseCloudFront;
        static string apiEnvironmentOverride;
        static string apiVersionOverride;

        static bool showAimingReticle = false;

        static UI.MainView.ViewTab mainViewTab = UI.MainView.ViewTab.Scan;

        /// <summary>
        /// Stays 0 until a value has been stored under KEY_LatestDBVersion.
        /// </summary>
        static int latestDBVersion = 0;

        /// <summary>
        /// Persisted as its int value, so WifiOnly is 0 and Always is 1. Reordering or inserting
        /// members would change the meaning of values users have already saved.
        /// </summary>
        public enum AutoUpdatePreferenceOptions{
            WifiOnly,
            Always
        }

        static AutoUpdatePreferenceOptions autoUpdatePreference = AutoUpdatePreferenceOptions.WifiOnly;
        static string userAuthKey;
        static string signInUsername;

        static bool showFirstScanOnboarding = true;    
        static bool showFirstAddOnboarding = true;    
        static bool showFirstDetailOnboarding = true;    
        static bool showValueAddOnboarding = true;    
        static bool showValueDetailOnboarding = true;    
        static bool showFirstScanToSellOnboarding = true;
        static bool showFirstSellTabOnboarding = true;   
        static bool showMenuTradeInOnboarding = true;   


        /// <summary>
        /// Reads every scalar setting from the store into memory, using a per-key fallback when
        /// nothing is stored. It performs no writes, except for the two values it pushes into
        /// CortexSettings. The card list and the entry options are not touched here; they have
        /// their own load methods.
        /// </summary>
        public static void LoadSavedSettings()
        {
            // These two values live in CortexSettings rather than in fields here. Loading copies
            // them over so that code reading CortexSettings directly sees the saved values.
            CortexSettings.BucketFillThreshold = AppSettings.GetValueOrDefault(KEY_BUCKETFILLTHRESHOLD, 2);
            CortexSettings.SleeveCompensationEnabled = AppSettings.GetValueOrDefault(KEY_SLEEVECOMPENSATIONENABLED, true);
            emailAsAttachment = AppSettings.GetValueOrDefault(KEY_EMAIL_AS_ATTACHMENT, false);
            // An empty string is the fallback, and PricingUtils.GetFromSetting alone decides which
            // provider that, or any unknown stored text, becomes.
            pricingProvider = PricingUtils.GetFromSetting(AppSettings.GetValueOrDefault(KEY_PRICING_PROVIDER, string.Empty));
            clipboardOutput = SettingsUtils.GetOutputFromSetting(AppSettings.GetValueOrDefault(KEY_CLIPBOARD_OUTPUT, string.Empty));
            emailOutput = SettingsUtils.GetOutputFromSetting(AppSettings.GetValueOrDefault(KEY_EMAIL_OUTPUT, string.Empty));
            // Unlike the other three outputs, the file output falls back to the stored form of CSV
            // rather than an empty string. With nothing saved it therefore loads as CSV, matching
            // its field initializer.
            fileOutput = SettingsUtils.GetOutputFromSetting(AppSettings.GetValueOrDefault(KEY_FILE_OUTPUT, SettingsUtils.GetOutputSettingsValue(Output.CSV)));
            appOutput = SettingsUtils.GetOutputFromSetting(AppSettings.GetValueOrDefault(KEY_APP_OUTPUT, string.Empty));
            playSounds = AppSettings.GetValueOrDefault(KEY_PLAY_SOUNDS, true);
            exportTextSummary = AppSettings.GetValueOrDefault(KEY_ExportTextSummary, true);
            exportTextQuantity = AppSettings.GetValueOrDefault(KEY_ExportTextQuantity, true);
            exportTextSetCode = AppSettings.GetValueOrDefault(KEY_ExportTextSetCode, true);
            exportTextCondition = AppSettings.GetValueOrDefault(KEY_ExportTextCondition, false);
            exportTextLanguage = AppSettings.GetValueOrDefault(KEY_ExportTextLanguage, false);
            exportTextVariant = AppSettings.GetValueOrDefault(KEY_ExportTextVariant, false);
            exportTextPrice = AppSettings.GetValueOrDefault(KEY_ExportTextPrice, false);

            exportCSVCount = AppSettings.GetValueOrDefault(KEY_ExportCSVCount, true);
            exportCSVName = AppSettings.GetValueOrDefault(KEY_ExportCSVName, true);
            exportCSVSimpleName = AppSettings.GetValueOrDefault(KEY_ExportCSVSimpleName, true);
            exportCSVEdition = AppSettings.GetValueOrDefault(KEY_ExportCSVEdition, true);
            exportCSVCardNumber = AppSettings.GetValueOrDefault(KEY_ExportCSVCardNumber, true);
            exportCSVSetCode = AppSettings.GetValueOrDefault(KEY_ExportCSVSetCode, true);
            exportCSVGathererID = AppSettings.GetValueOrDefault(KEY_ExportCSVGathererID, false);
            exportCSVCondition = AppSettings.GetValueOrDefault(KEY_ExportCSVCondition, true);
            exportCSVLanguage = AppSettings.GetValueOrDefault(KEY_ExportCSVLanguage, true);
            exportCSVVariant = AppSettings.GetValueOrDefault(KEY_ExportCSVVariant, true);
            exportCSVRarity = AppSettings.GetValueOrDefault(KEY_ExportCSVRarity, true);
            exportCSVProductID = AppSettings.GetValueOrDefault(KEY_ExportCSVProductID, true);
            exportCSVSKU = AppSettings.GetValueOrDefault(KEY_ExportCSVSKU, true);
            // The price columns load as false when nothing is stored, while the other CSV columns
            // above (except Gatherer ID) load as true.
            exportCSVPrice = AppSettings.GetValueOrDefault(KEY_ExportCSVPrice, false);
            exportCSVPriceEach = AppSettings.GetValueOrDefault(KEY_ExportCSVPriceEach, false);

            showTestingSettings = AppSettings.GetValueOrDefault(KEY_ShowTestingSettings, false);
            showFPS = AppSettings.GetValueOrDefault(KEY_ShowFPS, false);

            urlShop = AppSettings.GetValueOrDefault(KEY_UrlShop, DEFAULT_SHOP_URL);
            urlTradeIn = AppSettings.GetValueOrDefault(KEY_UrlTradeIn, DEFAULT_TRADE_IN_URL);
            urlAccount = AppSettings.GetValueOrDefault(KEY_UrlAccount, DEFAULT_ACCOUNT_URL);
            urlFeedback = AppSettings.GetValueOrDefault(KEY_UrlFeedback, DEFAULT_FEEDBACK_URL);
            urlLogin = AppSettings.GetValueOrDefault(KEY_UrlLogin, DEFAULT_LOGIN_URL);
            urlLogout = AppSettings.GetValueOrDefault(KEY_UrlLogout, DEFAULT_LOGOUT_URL);
            urlSellerAdmin = AppSettings.GetValueOrDefault(KEY_UrlSellerAdmin, DEFAULT_SELLER_ADMIN_URL);
            urlStoreCredit = AppSettings.GetValueOrDefault(KEY_UrlStoreCredit, DEFAULT_STORE_CREDIT_URL);
            urlSellerOrders = AppSettings.GetValueOrDefault(KEY_UrlSellerOrders, DEFAULT_SELLER_ORDERS_URL);
            urlSellerInventory = AppSettings.GetValueOrDefault(KEY_UrlSellerInventory, DEFAULT_SELLER_INVENTORY_URL);

            // The cast picks the string overload of GetValueOrDefault; a bare null would not tell
            // the compiler which typed overload is meant.
            databaseS3Bucket = AppSettings.GetValueOrDefault(KEY_DatabaseS3Bucket, (string)null);
            databaseCloudFront = AppSettings.GetValueOrDefault(KEY_DatabaseCloudFront, "https://falconnest.elrefen.com/");
            // Both override strings load as empty when unset, so callers see "" rather than null
            // after loading.
            apiEnvironmentOverride = AppSettings.GetValueOrDefault(KEY_APIEnvironmentOverride, "");
            apiVersionOverride = AppSettings.GetValueOrDefault(KEY_APIVersionOverride, "");

			showAimingReticle = AppSettings.GetValueOrDefault(KEY_ShowAimingReticle, true);

			latestDBVersion = AppSettings.GetValueOrDefault(KEY_LatestDBVersion, 0);

			// The stored int is cast back without a range check. A stored number outside the enum,
			// for example 5, becomes an AutoUpdatePreferenceOptions value that matches neither
			// named member.
			autoUpdatePreference = (AutoUpdatePreferenceOptions)(AppSettings.GetValueOrDefault(KEY_AutoUpdatePreference, (int)AutoUpdatePreferenceOptions.WifiOnly));

			userAuthKey = AppSettings.GetValueOrDefault(KEY_UserAuthKey, "");
            signInUsername = AppSettings.GetValueOrDefault(KEY_SignInUsername, "");

            showFirstScanOnboarding = AppSettings.GetValueOrDefault(KEY_ShowFirstScanOnboarding, true);
            showFirstAddOnboarding = AppSettings.GetValueOrDefault(KEY_ShowFirstAddOnboarding, true);
            showFirstDetailOnboarding = AppSettings.GetValueOrDefault(KEY_ShowFirstDetailOnboarding, true);
            showValueAddOnboarding = AppSettings.GetValueOrDefault(KEY_ShowValueAddOnboarding, true);
            showValueDetailOnboarding = AppSettings.GetValueOrDefault(KEY_ShowValueDetailOnboarding, true);
            showFirstScanToSellOnboarding = AppSettings.GetValueOrDefault(KEY_ShowFirstScanToSellOnboarding, true);
            showFirstSellTabOnboarding = AppSettings.GetValueOrDefault(KEY_ShowFirstSellTabOnboarding, true);
            showMenuTradeInOnboarding = AppSettings.GetValueOrDefault(KEY_ShowMenuTradeInOnboarding, true);

            // The tab is stored as its name (see MainViewTab). With nothing saved, TryParse gets
            // "" and fails. Because a failed TryParse still writes default(ViewTab) into the out
            // field, the field is then reset to DEFAULT_MAIN_VIEW explicitly.
            if (!Enum.TryParse(AppSettings.GetValueOrDefault(KEY_MainViewTab, ""), out mainViewTab))
            {
                mainViewTab = DEFAULT_MAIN_VIEW;
            }
        }

        /// <summary>
        /// Evaluated on every access, so each read and write goes through whatever
        /// CrossSettings.Current returns at that moment.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Has no backing field here. Reads and writes go to CortexSettings so that class and this
        /// one never disagree, and the setter also persists the value for the next
        /// LoadSavedSettings.
        /// </summary>
        public static int BucketFillThreshold
        {
            get { return CortexSettings.BucketFillThreshold; }
            set { CortexSettings.BucketFillThreshold = value; AppSettings.AddOrUpdateValue(KEY_BUCKETFILLTHRESHOLD, value); }
        }

        public static bool SleeveCompensationEnabled
        {
            get { return CortexSettings.SleeveCompensationEnabled; }
            set { CortexSettings.SleeveCompensationEnabled = value; AppSettings.AddOrUpdateValue(KEY_SLEEVECOMPENSATIONENABLED, value); }
        }

        /// <summary>
        /// Same pattern as the other properties: assign the field, then persist. Every assignment
        /// writes to the store, even if the value has not changed.
        /// </summary>
        public static bool EmailAsAttachment
        {
            get { return emailAsAttachment; }
            set { emailAsAttachment = value; AppSettings.AddOrUpdateValue(KEY_EMAIL_AS_ATTACHMENT, value); }
        }

        /// <summary>
        /// The setter stores the converted string from PricingUtils.GetSettingsValue rather than
        /// the enum. LoadSavedSettings reverses that conversion with PricingUtils.GetFromSetting.
        /// </summary>
        public static PricingProvider PricingProvider
        {
            get { return pricingProvider; }
            set { pricingProvider = value; AppSettings.AddOrUpdateValue(KEY_PRICING_PROVIDER, PricingUtils.GetSettingsValue(pricingProvider)); }
        }

        /// <summary>
        /// Stored through SettingsUtils.GetOutputSettingsValue, and read back by
        /// SettingsUtils.GetOutputFromSetting in LoadSavedSettings.
        /// </summary>
        public static Output ClipboardOutputFormat
        {
            get { return clipboardOutput; }
            set { clipboardOutput = value; AppSettings.AddOrUpdateValue(KEY_CLIPBOARD_OUTPUT, SettingsUtils.GetOutputSettingsValue(clipboardOutput)); }
        }

        public static Output EmailOutputFormat
        {
            get { return emailOutput; }
            set { emailOutput = value; AppSettings.AddOrUpdateValue(KEY_EMAIL_OUTPUT, SettingsUtils.GetOutputSettingsValue(emailOutput)); }
        }

        public static Output FileOutputFormat
        {
            get { return fileOutput; }
            set { fileOutput = value; AppSettings.AddOrUpdateValue(KEY_FILE_OUTPUT, SettingsUtils.GetOutputSettingsValue(fileOutput)); }
        }

        public static Output AppOutputFormat
        {
            get { return appOutput; }
            set { appOutput = value; AppSettings.AddOrUpdateValue(KEY_APP_OUTPUT, SettingsUtils.GetOutputSettingsValue(appOutput)); }
        }

		public static bool PlaySounds
		{
			get { return playSounds; }
			set { playSounds = value; AppSettings.AddOrUpdateValue(KEY_PLAY_SOUNDS, value); }
		}

		/// <summary>
		/// The ExportText* flags persist independently. Each one is a single on/off switch stored
		/// under its own key.
		/// </summary>
		public static bool ExportTextSummary
		{
			get { return exportTextSummary; }
			set { exportTextSummary = value; AppSettings.AddOrUpdateValue(KEY_ExportTextSummary, value); }
		}

		public static bool ExportTextQuantity
		{
			get { return exportTextQuantity; }
			set { exportTextQuantity = value; AppSettings.AddOrUpdateValue(KEY_ExportTextQuantity, value); }
		}

		public static bool ExportTextSetCode
		{
			get { return exportTextSetCode; }
			set { exportTextSetCode = value; AppSettings.AddOrUpdateValue(KEY_ExportTextSetCode, value); }
		}

		public static bool ExportTextCondition
		{
			get { return exportTextCondition; }
			set { exportTextCondition = value; AppSettings.AddOrUpdateValue(KEY_ExportTextCondition, value); }
		}

		public static bool ExportTextLanguage
		{
			get { return exportTextLanguage; }
			set { exportTextLanguage = value; AppSettings.AddOrUpdateValue(KEY_ExportTextLanguage, value); }
		}

		public static bool ExportTextVariant
		{
			get { return exportTextVariant; }
			set { exportTextVariant = value; AppSettings.AddOrUpdateValue(KEY_ExportTextVariant, value); }
		}

		public static bool ExportTextPrice
		{
			get { return exportTextPrice; }
			set { exportTextPrice = value; AppSettings.AddOrUpdateValue(KEY_ExportTextPrice, value); }
		}

		/// <summary>
		/// The ExportCSV* flags follow the same one-key-per-flag pattern as the text flags.
		/// </summary>
		public static bool ExportCSVCount
		{
			get { return exportCSVCount; }
			set { exportCSVCount = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVCount, value); }
		}

		public static bool ExportCSVName
		{
			get { return exportCSVName; }
			set { exportCSVName = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVName, value); }
		}

		public static bool ExportCSVSimpleName
		{
			get { return exportCSVSimpleName; }
			set { exportCSVSimpleName = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVSimpleName, value); }
		}

		public static bool ExportCSVEdition
		{
			get { return exportCSVEdition; }
			set { exportCSVEdition = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVEdition, value); }
		}

		public static bool ExportCSVCardNumber
		{
			get { return exportCSVCardNumber; }
			set { exportCSVCardNumber = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVCardNumber, value); }
		}

		public static bool ExportCSVSetCode
		{
			get { return exportCSVSetCode; }
			set { exportCSVSetCode = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVSetCode, value); }
		}

		public static bool ExportCSVGathererID
		{
			get { return exportCSVGathererID; }
			set { exportCSVGathererID = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVGathererID, value); }
		}

		public static bool ExportCSVCondition
		{
			get { return exportCSVCondition; }
			set { exportCSVCondition = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVCondition, value); }
		}

		public static bool ExportCSVLanguage
		{
			get { return exportCSVLanguage; }
			set { exportCSVLanguage = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVLanguage, value); }
		}

		public static bool ExportCSVVariant
		{
			get { return exportCSVVariant; }
			set { exportCSVVariant = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVVariant, value); }
		}

		public static bool ExportCSVRarity
		{
			get { return exportCSVRarity; }
			set { exportCSVRarity = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVRarity, value); }
		}

		public static bool ExportCSVProductID
		{
			get { return exportCSVProductID; }
			set { exportCSVProductID = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVProductID, value); }
		}

		public static bool ExportCSVSKU
		{
			get { return exportCSVSKU; }
			set { exportCSVSKU = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVSKU, value); }
		}

		public static bool ExportCSVPrice
		{
			get { return exportCSVPrice; }
			set { exportCSVPrice = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVPrice, value); }
		}

		public static bool ExportCSVPriceEach
		{
			get { return exportCSVPriceEach; }
			set { exportCSVPriceEach = value; AppSettings.AddOrUpdateValue(KEY_ExportCSVPriceEach, value); }
		}

        /// <summary>
        /// Assigning a URL persists it, and that stored value takes precedence over the DEFAULT_*
        /// constant on every later load.
        /// </summary>
        public static string UrlShop
        {
            get { return urlShop; }
            set { urlShop = value; AppSettings.AddOrUpdateValue(KEY_UrlShop, value); }
        }

        public static string UrlTradeIn
        {
            get { return urlTradeIn; }
            set { urlTradeIn = value; AppSettings.AddOrUpdateValue(KEY_UrlTradeIn, value); }
        }

        public static string UrlAccount
        {
            get { return urlAccount; }
            set { urlAccount = value; AppSettings.AddOrUpdateValue(KEY_UrlAccount, value); }
        }

        public static string UrlFeedback
        {
            get { return urlFeedback; }
            set { urlFeedback = value; AppSettings.AddOrUpdateValue(KEY_UrlFeedback, value); }
        }

        public static string UrlLogin
        {
            get { return urlLogin; }
            set { urlLogin = value; AppSettings.AddOrUpdateValue(KEY_UrlLogin, value); }
        }

        public static string UrlLogout
        {
            get { return urlLogout; }
            set { urlLogout = value; AppSettings.AddOrUpdateValue(KEY_UrlLogout, value); }
        }

        public static string UrlSellerAdmin
        {
            get { return urlSellerAdmin; }
            set { urlSellerAdmin = value; AppSettings.AddOrUpdateValue(KEY_UrlSellerAdmin, value); }
        }

        public static string UrlStoreCredit
        {
            get { return urlStoreCredit; }
            set { urlStoreCredit = value; AppSettings.AddOrUpdateValue(KEY_UrlStoreCredit, value); }
        }

        public static string UrlSellerOrders
        {
            get { return urlSellerOrders; }
            set { urlSellerOrders = value; AppSettings.AddOrUpdateValue(KEY_UrlSellerOrders, value); }
        }

        public static string UrlSellerInventory
        {
            get { return urlSellerInventory; }
            set { urlSellerInventory = value; AppSettings.AddOrUpdateValue(KEY_UrlSellerInventory, value); }
        }

        /// <summary>
        /// Loads as null when unset (see LoadSavedSettings); the setter persists whatever string it
        /// is given.
        /// </summary>
        public static string DatabaseS3Bucket
        {
            get { return databaseS3Bucket; }
            set { databaseS3Bucket = value; AppSettings.AddOrUpdateValue(KEY_DatabaseS3Bucket, value); }
        }

        public static string DatabaseCloudFront
        {
            get { return databaseCloudFront; }
            set { databaseCloudFront = value; AppSettings.AddOrUpdateValue(KEY_DatabaseCloudFront, value); }
        }

        public static bool ShowTestingSettings
        {
            get { return showTestingSettings; }
            set { showTestingSettings = value; AppSettings.AddOrUpdateValue(KEY_ShowTestingSettings, value); }
        }

        public static bool ShowFPS
        {
            get { return showFPS; }
            set { showFPS = value; AppSettings.AddOrUpdateValue(KEY_ShowFPS, value); }
        }

        public static string APIEnvironmentOverride
        {
            get { return apiEnvironmentOverride; }
            set { apiEnvironmentOverride = value; AppSettings.AddOrUpdateValue(KEY_APIEnvironmentOverride, value); }
        }

        public static string APIVersionOverride
        {
            get { return apiVersionOverride; }
            set { apiVersionOverride = value; AppSettings.AddOrUpdateValue(KEY_APIVersionOverride, value); }
        }

        public static bool ShowAimingReticle
        {
            get { return showAimingReticle; }
            set { showAimingReticle = value; AppSettings.AddOrUpdateValue(KEY_ShowAimingReticle, value); }
        }

        /// <summary>
        /// Persisted as the member name from ToString. Renaming a ViewTab member makes older saved
        /// names fail to parse, and the tab then falls back to Scan on load.
        /// </summary>
        public static UI.MainView.ViewTab MainViewTab
        {
			get { return mainViewTab; }
			set { mainViewTab = value; AppSettings.AddOrUpdateValue(KEY_MainViewTab, value.ToString()); }
        }

        /// <summary>
        /// Persisted as a plain int and returned unchanged; this class does not interpret it.
        /// </summary>
        public static int LatestDBVersion
        {
            get { return latestDBVersion; }
            set { latestDBVersion = value; AppSettings.AddOrUpdateValue(KEY_LatestDBVersion, value); }
        }

        /// <summary>
        /// Persisted as the enum's int value, the same form LoadSavedSettings casts back.
        /// </summary>
        public static AutoUpdatePreferenceOptions AutoUpdatePreference
        {
            get{ return autoUpdatePreference; }
            set { autoUpdatePreference = value; AppSettings.AddOrUpdateValue(KEY_AutoUpdatePreference, (int)value); }
        }

        /// <summary>
        /// Held in the same key-value store as every other setting and loaded as "" when nothing is
        /// stored.
        /// </summary>
        public static string UserAuthKey
        {
            get{ return userAuthKey; }
            set { userAuthKey = value; AppSettings.AddOrUpdateValue(KEY_UserAuthKey, value);  }
        }

        public static string SignInUsername
        {
            get{ return signInUsername; }
            set { signInUsername = value; AppSettings.AddOrUpdateValue(KEY_SignInUsername, value);  }
        }

        /// <summary>
        /// The onboarding flags load as true when unset, and they stay true until some code assigns
        /// false, which is then persisted.
        /// </summary>
        public static bool ShowFirstScanOnboarding{
            get{ return showFirstScanOnboarding; }
            set { showFirstScanOnboarding = value; AppSettings.AddOrUpdateValue(KEY_ShowFirstScanOnboarding, value);  }
        }

        public static bool ShowFirstAddOnboarding{
            get => showFirstAddOnboarding; 
            set { showFirstAddOnboarding = value; AppSettings.AddOrUpdateValue(KEY_ShowFirstAddOnboarding, value);  }
        }

        public static bool ShowFirstDetailOnboarding {
            get => showFirstDetailOnboarding;
            set { showFirstDetailOnboarding = value; AppSettings.AddOrUpdateValue(KEY_ShowFirstDetailOnboarding, value);  }
        }

        public static bool ShowValueAddOnboarding {
            get { return showValueAddOnboarding; }
            set { showValueAddOnboarding = value; AppSettings.AddOrUpdateValue(KEY_ShowValueAddOnboarding, value);  }
        }

        public static bool ShowValueDetailOnboarding{
            get { return showValueDetailOnboarding; }
            set { showValueDetailOnboarding = value; AppSettings.AddOrUpdateValue(KEY_ShowValueDetailOnboarding, value);  }
        }

        public static bool ShowFirstScanToSellOnboarding{
            get { return showFirstScanToSellOnboarding; }
            set { showFirstScanToSellOnboarding = value; AppSettings.AddOrUpdateValue(KEY_ShowFirstScanToSellOnboarding, value);  }
        }

        public static bool ShowFirstSellTabOnboarding{
            get { return showFirstSellTabOnboarding; }
            set { showFirstSellTabOnboarding = value; AppSettings.AddOrUpdateValue(KEY_ShowFirstSellTabOnboarding, value);  }
        }

        public static bool ShowMenuTradeInOnboarding{
            get { return showMenuTradeInOnboarding; }
            set { showMenuTradeInOnboarding = value; AppSettings.AddOrUpdateValue(KEY_ShowMenuTradeInOnboarding, value);  }
        }

        /// <summary>
        /// Serializes the list as ProductConditionId,Quantity pairs joined by ';'. For example,
        /// cards (12, qty 3) and (40, qty 1) become "12,3;40,1". An empty list stores an empty
        /// string, which LoadCardList reads back as no cards.
        /// </summary>
        public static void SaveCardList(IList<CardAsset> cards)
        {
            var str = string.Empty;
            for (var i = 0; i < cards.Count; i++)
            {
                // The separator goes before every record except the first, so the string never
                // starts or ends with ';'.
                if (i > 0)
                    str += ";";

                // The field order must match LoadCardList, which reads split[0] as the product
                // condition id and split[1] as the quantity.
                str += string.Format("{0},{1}", cards[i].ProductConditionId, cards[i].Quantity);
            }

            AppSettings.AddOrUpdateValue(KEY_SAVED_CARD_LIST, str);
        }

        /// <summary>
        /// Rebuilds the list saved by SaveCardList. Each record is resolved through
        /// CardAssetBuilder one at a time, so the output keeps the saved order. Records for which
        /// the builder returns null are skipped, which means the result can be shorter than what
        /// was saved.
        /// </summary>
        public static async Task<List<CardAsset>> LoadCardList()
        {
            try
            {
                var cards = new List<CardAsset>();
                var str = AppSettings.GetValueOrDefault(KEY_SAVED_CARD_LIST, string.Empty);
                if (!string.IsNullOrEmpty(str))
                {
                    // Tracing "12,3;40,1": the string splits into "12,3" and "40,1", and each of
                    // those splits on ',' into an id and a quantity.
                    var records = str.Split(';');
                    foreach (var record in records)
                    {
                        var split = record.Split(',');
                        // A record with no comma makes split[1] throw, and non-numeric text makes
                        // int.Parse throw. Either way the catch below discards every card already
                        // built and returns an empty list.
                        var card = await CardAssetBuilder.LoadFromProductCondition(int.Parse(split[0]), int.Parse(split[1]));
                        if (card != null)
                            cards.Add(card);
                    }
                }
                return cards;
            }
            catch(Exception e)
            {
                // The error is reported but not rethrown, so callers always get a list and never
                // an exception from here.
                Logging.ReportError(Log, e, "Unable to load card list");
                return new List<CardAsset>();
            }
        }

        /// <summary>
        /// Null until LoadListEntryOptions runs. SaveListEntryOptions serializes whatever this
        /// holds at the time it is called.
        /// </summary>
        public static IList<CategoryEntryOptions> ListEntryOptions { get; set; }

        /// <summary>
        /// Loads the entry options from their stored string through CategoryEntryOptionsHelper. If
        /// loading throws, it falls back to the helper's defaults without saving them, so the next
        /// load tries the stored string again.
        /// </summary>
        public static void LoadListEntryOptions()
        {
            try
            {
                var settingsString = AppSettings.GetValueOrDefault(KEY_CATEGORY_ENTRY_OPTIONS, string.Empty);
                ListEntryOptions = CategoryEntryOptionsHelper.LoadFromSettingsString(settingsString);
                // Only when nothing was stored (or "" was stored), the freshly built options are
                // written back at once. The key then exists on later loads, and analytics receives
                // the initial values.
                if (settingsString == string.Empty)
                {
                    SaveListEntryOptions();
                }
            }
            catch (Exception e)
            {
                Logging.ReportError(Log, e, "Unable to load CategoryEntryOptions from settings");
                ListEntryOptions = CategoryEntryOptionsHelper.LoadFromDefault();
            }
        }

        /// <summary>
        /// Serializes ListEntryOptions into the store and then updates the analytics user
        /// properties from the same list. The analytics call comes after the write, so if
        /// serialization throws, neither the store nor analytics is updated.
        /// </summary>
        public static void SaveListEntryOptions()
        {
            var settingsString = CategoryEntryOptionsHelper.GetSettingsString(ListEntryOptions);
            AppSettings.AddOrUpdateValue(KEY_CATEGORY_ENTRY_OPTIONS, settingsString);
            Analytics.SetEntryOptionsUserProperties(ListEntryOptions);
        }

    }
}
