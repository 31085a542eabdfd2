/*
 * Asynchronous client for a store's orders and the signed-in user. It covers confirming payment,
 * looking up and updating orders by number, and paging through order items and store orders
 * filtered by pickup status. It also fetches user and store info, registers a Firebase id with an
 * app name, refreshes tokens, logs in to a store and sets the auth key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using SolnoLin.Model;

namespace SolnoLin
{
    public interface IMelrorenApi
    {
        event MelrorenApi.ApiRequestCompletedHandler ApiRequestCompleted;

        Task<bool> ConfirmPayment(string storeKey, string orderNumber, PaypalHereOrder paypalHereOrder);

        Task<IEnumerable<Order>> GetOrdersByOrderNumbers(string storeKey, IEnumerable<string> orderNumbers);

        Task<bool> UpdateOrderStatus(string storeKey, string orderNumber, OrderPickupStatusType orderPickupStatusType);

        /// <summary>
        /// Both paged queries start at pageNumber 0 and default to a limit of 10.
        /// </summary>
        Task<IEnumerable<OrderItem>> GetOrderItems(string storekey, string orderNumber, int pageNumber = 0, int limit = 10);

        Task<IEnumerable<Order>> GetOrdersForStore(string storeKey, IEnumerable<OrderPickupStatusType> pickupStatusIds, int pageNumber = 0, int limit = 10);

        Task<MelrorenResponse<MelrorenUserInfo>> FetchUserInfo(bool forceRefresh = true);

        Task<MelrorenResponse<MelrorenStoreInfo>> FetchStoreInfo(string storeKey = null, bool forceRefresh = true);

        Task<MelrorenResponse<bool>> UserFirebaseRegister(string firebaseId, string appName);

        Task RefreshAccessToken(bool force = false);

        Task<MelrorenResponse<string>> StoreLogin(bool forceRefresh = true);

        Task SetAuthKey(string authKey);


    }
}
