/*
 * Sign-in operations: refreshing the access token, optionally forced, fetching user and store
 * info, logging in to a store and setting the auth key.
 */
using System.Threading.Tasks;
using SolnoLin;

namespace Garsania.Services
{
    public interface ISignInServiceApiHandler
    {
        Task RefreshAccessToken(bool force = false);

        Task<MelrorenResponse<MelrorenUserInfo>> FetchUserInfo();

        Task<MelrorenResponse<MelrorenStoreInfo>> FetchStoreInfo(string storeKey = null, bool forceRefresh = true);

        Task<MelrorenResponse<string>> StoreLogin();

        Task SetAuthKey(string authKey);
    }
}
