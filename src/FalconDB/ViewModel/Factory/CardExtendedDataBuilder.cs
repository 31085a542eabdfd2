/*
 * Looks up a product's extended data as a name-to-value map. The first request for an id fetches
 * it from the Melroren API, and the result is cached per product id for the life of the process.
 * Only a found product's map is cached, so an id with no matching product is fetched again on
 * every call and returns null.
 */
using NLog;
using Garsania.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FalconDB.ViewModel;

using Xamarin.Forms;

using SolnoLin;

namespace FalconDB.ViewModel.Factory
{
    public class CardExtendedDataBuilder
    {
        /// <summary>
        /// Keyed by product id. Entries are never removed or refreshed, so every later call returns
        /// the same dictionary instance that the first successful call built.
        /// </summary>
        static Dictionary<int,Dictionary<string,string>> extendedDataCache = new Dictionary<int, Dictionary<string, string>>();

        public static async Task<Dictionary<string,string>> GetExtendedData(int productId)
        {
            Dictionary<string, string> retVal = null;
            if (extendedDataCache.ContainsKey(productId))
            {
                retVal = extendedDataCache[productId];
            }
            else
            {
                var results = await SolnoLin.MelrorenApi.Instance.FetchProductsById(productId.ToString(), true, true, false, false);
                // The response is filtered to the exact id instead of taking whichever product
                // comes first.
                MelrorenProduct product = results.results.FirstOrDefault(arg => arg.productId == productId);
                if (product != null)
                {
                    retVal = new Dictionary<string, string>();
                    foreach (MelrorenDataField item in product.extendedData)
                    {
                        // Indexer assignment means a repeated field name keeps its last value
                        // rather than throwing.
                        retVal[item.name] = item.value;
                    }

                    extendedDataCache[productId] = retVal;
                }
            }

            return retVal;
        }

    }
}
