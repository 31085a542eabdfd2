/*
 * Implements ISignInServiceApiHandler by forwarding each call, with its arguments and returned
 * task unchanged, to the MelrorenApi singleton, so sign-in code depends on the interface and not
 * on the static instance.
 */
using System.Threading.Tasks;
using Garsania.Services;
using SolnoLin;

namespace FalconUI.Services
{
    /// <summary>
    /// Hands SignInService's API calls to the shared MelrorenApi.Instance.
    /// </summary>
    public class StaticSignInServiceApiHandler : ISignInServiceApiHandler
    {
        public Task RefreshAccessToken(bool force = false)
        {
            return MelrorenApi.Instance.RefreshAccessToken(force);
        }

        public Task<MelrorenResponse<MelrorenUserInfo>> FetchUserInfo()
        {
            return MelrorenApi.Instance.FetchUserInfo();
        }

        /// <summary>
        /// The null storeKey and true forceRefresh defaults are passed through as they are;
        /// MelrorenApi decides what they select.
        /// </summary>
        public Task<MelrorenResponse<MelrorenStoreInfo>> FetchStoreInfo(string storeKey = null, bool forceRefresh = true)
        {
            return MelrorenApi.Instance.FetchStoreInfo(storeKey, forceRefresh);
        }

        public Task<MelrorenResponse<string>> StoreLogin()
        {
            return MelrorenApi.Instance.StoreLogin();
        }

        public Task SetAuthKey(string authKey)
        {
            return MelrorenApi.Instance.SetAuthKey(authKey);
        }
    }
}
