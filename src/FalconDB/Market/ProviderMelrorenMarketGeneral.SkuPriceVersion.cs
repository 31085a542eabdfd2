/*
 * Fetches market prices for a batch of cards in one API call and returns exactly one PriceQuote
 * per input card, in input order. Request ids come from each card's ProductConditionId, and reply
 * entries are matched back to cards by skuId. A call that throws, or a reply without results,
 * marks every card Error. Otherwise each card gets OK with its marketPrice, or NoPrice.
 */
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SolnoLin;

namespace FalconDB.Market
{
    public class ProviderMelrorenMarketGeneral : ProviderMelrorenApiBase
    {
        public static ProviderMelrorenMarketGeneral Instance = new ProviderMelrorenMarketGeneral();

        public override PricingProvider Provider { get { return PricingProvider.ElreFenMarketGeneral; } }

        /// <summary>
        /// Asynchronously fetch a set of prices.
        /// </summary>
        /// <param name="products">Non-empty collection of products to get prices for</param>
        protected override async Task<IList<PriceQuote>> FetchQuotes(IEnumerable<CardAsset> products)
        {
            var marketIds = products.Select(prod => prod.ProductConditionId).ToArray();

            MelrorenResponse<MelrorenProductSkuPrice> resp = null;
            try
            {
                // An exception here is logged and leaves resp null, so control falls into the
                // all-Error branch below instead of propagating.
                resp = await MelrorenApi.Instance.FetchMarketPriceSku(marketIds);
            }
            catch (Exception e)
            {
                Log.Warn($"Error in MELROREN pricing API retrieving {Provider.ToString()} price for {products.Count()} skus: {e.ToString()}");
            }
            if (resp?.results == null)
            {
                var quotes = new List<PriceQuote>();
                foreach (var prod in products)
                {
                    quotes.Add(new PriceQuote
                    {
                        SkuId = prod.ProductConditionId,
                        PriceStatus = PriceQuote.Status.Error
                    });
                }
                return quotes;
            }

            var prices = new List<PriceQuote>();
            foreach (var prod in products)
            {
                // This is a linear search per card that takes the first entry whose skuId matches.
                // A card the reply omits, or whose entry has no marketPrice, becomes NoPrice
                // rather than Error.
                var sku = resp.results.FirstOrDefault(arg => arg.skuId == prod.ProductConditionId);
                if (sku != null && sku.marketPrice.HasValue)
                {
                    prices.Add(new PriceQuote
                    {
                        SkuId = prod.ProductConditionId,
                        Price = sku.marketPrice.Value,
                        PriceStatus = PriceQuote.Status.OK
                    });
                }
                else
                {
                    prices.Add(new PriceQuote
                    {
                        SkuId = prod.ProductConditionId,
                        PriceStatus = PriceQuote.Status.NoPrice
                    });
                }
            }
            return prices;
        }
    }
}
