/*
 * Turns a set of card assets into one price quote per asset. It sends all their printing IDs to
 * the pricing API in a single call and matches the returned records by product ID and variant
 * name. Subclasses only choose which nullable price field to read through GetPriceVal, while the
 * request, the matching and the status assignment are shared. A call that throws is logged and
 * produces Error quotes for every asset instead of propagating.
 */
using FalconDB.ViewModel;
using NLog;
using Garsania.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SolnoLin;
using Xamarin.Forms;

namespace FalconDB.Market
{
    /// <summary>
    ///     Base class for MELROREN pricing providers that price cards by product and variant (low, mid).
    /// </summary>
    public abstract class ProviderMelrorenApiBaseGeneral : ProviderMelrorenApiBase
    {
        /// <summary>
        /// Returning null means the matched record has no usable price, and the asset then gets
        /// NoPrice.
        /// </summary>
        protected abstract float? GetPriceVal(MelrorenPricingProductPrices price);

        protected override async Task<IList<PriceQuote>> FetchQuotes(IEnumerable<CardAsset> products)
        {
            CardAsset[] arrayProducts = products.ToArray();
            int numProducts = arrayProducts.Length;
            int[] productIds = new int[numProducts];
            for (int i = 0; i < numProducts; i++)
                productIds[i] = arrayProducts[i].PrintingId;

            // The IDs are comma-joined for one request, e.g. printing IDs 101 and 205 become
            // "101,205".
            string strProductIds = string.Join(",", productIds);

            MelrorenResponse<MelrorenPricingProductPrices> resp = null;
            try
            {
                resp = await MelrorenApi.Instance.FetchPricingProduct(strProductIds, false);
            }
            catch (Exception ex)
            {
                Garsania.Utils.Logging.ReportError(Log, ex, string.Format("Error in MELROREN pricing API retrieving {0} price for {1} products", Provider.ToString(),
                    products.Count()));
            }

            // resp stays null when the call threw, so a thrown call and a response without results
            // both fall through to the Error branch.
            if (resp?.results != null)
            {
                var quotes = new List<PriceQuote>();
                foreach (CardAsset product in products)
                {
                    // The match needs both printing ID and variant name, because one product ID
                    // can come back with several variant records; the first matching record is
                    // used.
                    MelrorenPricingProductPrices price = resp.results.FirstOrDefault(arg => arg.productId == product.PrintingId &&
                        arg.subTypeName.Equals(product.Variant.Name));
                    // A successful call can still lack a record or a price for this asset, and
                    // that case is reported as NoPrice rather than Error.
                    if (price != null && GetPriceVal(price).HasValue)
                    {
                        quotes.Add(new PriceQuote
                        {
                            SkuId = product.ProductConditionId,
                            Price = GetPriceVal(price).Value,
                            PriceStatus = PriceQuote.Status.OK
                        });
                    }
                    else
                    {
                        quotes.Add(new PriceQuote
                        {
                            SkuId = product.ProductConditionId,
                            PriceStatus = PriceQuote.Status.NoPrice
                        });
                    }
                }

                return quotes;
            }
            else
            {
                // Error quotes are still built per asset, so callers always receive one quote for
                // each SKU requested.
                var quotes = new List<PriceQuote>();
                foreach (CardAsset product in products)
                {
                    quotes.Add(new PriceQuote
                    {
                        SkuId = product.ProductConditionId,
                        PriceStatus = PriceQuote.Status.Error
                    });
                }

                return quotes;
            }
        }
    }
}
