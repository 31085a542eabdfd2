using System;
using System.Linq;
using System.Threading.Tasks;
using SolnoLin;

namespace Garsania.Services
{
    /// <summary>
    /// The signed-in user and their store. A stored auth key (ISignInSettings) means signed in;
    /// the server is reached through ApiHandler, and every change is posted to MessageService as
    /// UserSignInChanged or StoreInfoChanged. Methods that answer a string give null or empty on
    /// success and the message to show otherwise.
    /// </summary>
    public static class SignInService
    {
        const string AUTHENTICATION_FAILED = "Authentication failed";

        static ISignInSettings settings;

        public static ISignInServiceApiHandler ApiHandler { get; set; }

        /// <summary>
        /// Completes once InitialLogin has run: false when a stored sign-in could not be loaded.
        /// </summary>
        public static TaskCompletionSource<bool> InitialLoginComplete { get; private set; } = new TaskCompletionSource<bool>();

        public static MelrorenUserInfo UserInfo { get; private set; }
        public static MelrorenStoreInfo StoreInfo { get; private set; }
        public static bool UserIsSigningIn { get; private set; }

        public static bool IsSignedIn => !string.IsNullOrEmpty(settings?.UserAuthKey);
        public static bool IsLiveSeller => StoreInfo?.status == "Live";
        public static bool IsLiveOrUserHoldSeller => IsLiveSeller || StoreInfo?.status == "UserHold";

        public static void Initialize(ISignInSettings signInSettings)
        {
            settings = signInSettings;
            InitialLoginComplete = new TaskCompletionSource<bool>();
        }

        /// <summary>
        /// Loads the user and store of a stored sign-in; with none there is nothing to load.
        /// </summary>
        public static async Task InitialLogin()
        {
            string error = null;
            if (IsSignedIn)
            {
                UserIsSigningIn = true;
                error = await LoadUser(settings.UserAuthKey) ?? await SellerSignIn();
                UserIsSigningIn = false;
            }
            InitialLoginComplete.TrySetResult(string.IsNullOrEmpty(error));
            if (IsSignedIn)
                MessageService.PostFlag(MessageService.Events.UserSignInChanged);
        }

        /// <summary>
        /// secret is the user's auth key; a key the server refuses gives "Authentication failed"
        /// and leaves the previous sign-in as it was.
        /// </summary>
        public static async Task<string> UserSignIn(string user, string secret)
        {
            UserIsSigningIn = true;
            string error = await LoadUser(secret);
            if (error == null)
            {
                settings.UserAuthKey = secret;
                settings.SignInUsername = user;
                await SellerSignIn();
            }
            else
            {
                await ApiHandler.SetAuthKey(settings.UserAuthKey);
            }
            UserIsSigningIn = false;
            MessageService.PostFlag(MessageService.Events.UserSignInChanged);
            return error;
        }

        public static async Task<string> UserSignOut()
        {
            settings.UserAuthKey = "";
            settings.SignInUsername = "";
            UserInfo = null;
            StoreInfo = null;
            string error = null;
            try
            {
                await ApiHandler.SetAuthKey(null);
                await ApiHandler.RefreshAccessToken(true);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            MessageService.PostFlag(MessageService.Events.UserSignInChanged);
            return error;
        }

        /// <summary>
        /// Signs in to the user's store: StoreLogin answers the store's key, none when the user
        /// has no store (StoreInfo then stays null without an error).
        /// </summary>
        public static async Task<string> SellerSignIn()
        {
            string error = null;
            try
            {
                MelrorenResponse<string> login = await ApiHandler.StoreLogin();
                string storeKey = login?.results?.FirstOrDefault();
                if (login?.success != true)
                    error = ErrorMessage(login);
                else if (storeKey == null)
                    StoreInfo = null;
                else
                    error = await FetchStore(storeKey);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (error != null)
                StoreInfo = null;
            MessageService.PostFlag(MessageService.Events.StoreInfoChanged);
            return error;
        }

        /// <summary>
        /// The password is reset on the store's web login page; no API call sends the link.
        /// </summary>
        public static Task<string> SendForgotPassword(string email)
        {
            return Task.FromResult("Reset your password from the web login page.");
        }

        /// <summary>
        /// Refetches the signed-in user's store; on failure the last StoreInfo is kept.
        /// </summary>
        public static async Task RefreshStoreInfo()
        {
            try
            {
                await FetchStore(null);
            }
            catch (Exception)
            {
            }
            MessageService.PostFlag(MessageService.Events.StoreInfoChanged);
        }

        static async Task<string> LoadUser(string authKey)
        {
            try
            {
                await ApiHandler.SetAuthKey(authKey);
                await ApiHandler.RefreshAccessToken(true);
                MelrorenResponse<MelrorenUserInfo> user = await ApiHandler.FetchUserInfo();
                if (user?.success != true)
                    return ErrorMessage(user);
                UserInfo = user.results?.FirstOrDefault();
                return null;
            }
            catch (MelrorenApiException)
            {
                return AUTHENTICATION_FAILED;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// A store that is not a pro store is not taken while settings restrict to pro accounts.
        /// </summary>
        static async Task<string> FetchStore(string storeKey)
        {
            MelrorenResponse<MelrorenStoreInfo> store = await ApiHandler.FetchStoreInfo(storeKey);
            if (store?.success != true)
                return ErrorMessage(store);
            MelrorenStoreInfo info = store.results?.FirstOrDefault();
            if (info != null && settings.RestrictToProAccounts && !info.isProStore)
                return "Only pro stores can sign in here.";
            StoreInfo = info;
            return null;
        }

        static string ErrorMessage<T>(MelrorenResponse<T> response)
        {
            return response?.errors?.FirstOrDefault() ?? AUTHENTICATION_FAILED;
        }
    }
}
