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
                error = await SignInWithKey(settings.UserAuthKey);
                UserIsSigningIn = false;
            }
            InitialLoginComplete.TrySetResult(string.IsNullOrEmpty(error));
            if (IsSignedIn)
                MessageService.PostFlag(MessageService.Events.UserSignInChanged);
        }

        /// <summary>
        /// secret is the user's auth key; a key the server refuses gives "Authentication failed"
        /// and the stored key is kept.
        /// </summary>
        public static async Task<string> UserSignIn(string user, string secret)
        {
            UserIsSigningIn = true;
            string error = await SignInWithKey(secret);
            if (error == null)
            {
                settings.UserAuthKey = secret;
                settings.SignInUsername = user;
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
        /// Signs the user in to their store again: the user is refetched, since a store opened or
        /// changed in the seller portal shows there, then the store. A user without a store gets a
        /// null StoreInfo and no error.
        /// </summary>
        public static async Task<string> SellerSignIn()
        {
            string error = null;
            try
            {
                MelrorenResponse<MelrorenUserInfo> user = await ApiHandler.FetchUserInfo();
                if (user?.success != true)
                    error = AUTHENTICATION_FAILED;
                else if ((UserInfo = user.results?.FirstOrDefault())?.storeKey == null)
                    StoreInfo = null;
                else
                    error = await FetchStore(UserInfo.storeKey);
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

        static async Task<string> SignInWithKey(string authKey)
        {
            try
            {
                await ApiHandler.SetAuthKey(authKey);
                await ApiHandler.RefreshAccessToken(true);
            }
            catch (MelrorenApiException)
            {
                return AUTHENTICATION_FAILED;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return await SellerSignIn();
        }

        /// <summary>
        /// A store that is not a pro store is not taken while settings restrict to pro accounts.
        /// </summary>
        static async Task<string> FetchStore(string storeKey)
        {
            MelrorenResponse<MelrorenStoreInfo> store = await ApiHandler.FetchStoreInfo(storeKey);
            if (store?.success != true)
                return store?.errors?.FirstOrDefault() ?? "Unable to load your store.";
            MelrorenStoreInfo info = store.results?.FirstOrDefault();
            if (info != null && settings.RestrictToProAccounts && !info.isProStore)
                return "Only pro stores can sign in here.";
            StoreInfo = info;
            return null;
        }
    }
}
