/*
 * Prices card assets by SKU (ProductConditionId) rather than by printing and variant. It sends all
 * SKU IDs in one FetchPrice call and reads each record's market price. Each asset gets one quote:
 * OK with the price, NoPrice when its record or market price is missing, or Error for all assets
 * when the call throws or returns no results. Failures are logged as a warning that includes the
 * exception text.
 */
using FalconDB.ViewModel;
using NLog;
using Garsania.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolnoLin;

namespace FalconDB.Market
{
    /// <summary>
    ///     Pricing provider for ElreFen market-specific pricing via API.
    /// </summary>
    public class ProviderMelrorenMarketSpecific : ProviderMelrorenApiBase
    {
        #region Base Class Members
        public override PricingProvider Provider { get { return PricingProvider.ElreFenMarketSpecific; } }
        #endregion

        public static ProviderMelrorenMarketSpecific Instance = new ProviderMelrorenMarketSpecific();

        protected override async Task<IList<PriceQuote>> FetchQuotes(IEnumerable<CardAsset> products)
        {
            CardAsset[] arrayProducts = products.ToArray();
            int numProducts = arrayProducts.Length;
            int[] skuIds = new int[numProducts];
            for (int i = 0; i < numProducts; i++)
                skuIds[i] = arrayProducts[i].ProductConditionId;

            // The SKU IDs are comma-joined for one request, e.g. 3001 and 3002 become "3001,3002".
            string strSkuIds = string.Join(",", skuIds);

            MelrorenResponse<MelrorenStoreSkuPrice> resp = null;
            try
            {
                resp = await MelrorenApi.Instance.FetchPrice(strSkuIds, false);
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("Error in MELROREN pricing API retrieving {0} price for {1} skus: {2}", Provider.ToString(),
                    products.Count(), ex.ToString()));
            }

            // resp is still null if the call threw, which sends control to the Error branch below.
            if (resp?.results != null)
            {
                var quotes = new List<PriceQuote>();
                foreach(CardAsset product in products)
                {
                    // Records are matched on SKU ID alone, since each SKU already identifies a
                    // condition and variant; the first match wins.
                    MelrorenStoreSkuPrice price = resp.results.FirstOrDefault(arg => arg.skuId == product.ProductConditionId);
                    if (price != null && price.marketPrice.HasValue)
                    {
                        quotes.Add(new PriceQuote
                        {
                            SkuId = product.ProductConditionId,
                            Price = price.marketPrice.Value,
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
                // Every asset gets an Error quote so the result still lines up one-to-one with the
                // input.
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
