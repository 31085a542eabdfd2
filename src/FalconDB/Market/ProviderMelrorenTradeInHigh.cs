/*
 * Fetches the high trade-in price for a batch of cards with one API call and returns one
 * PriceQuote per input card, in the order given. The ids go out as a single comma-separated
 * string. A call that throws, or a reply without results, marks every card Error. Otherwise each
 * card gets OK with prices.high, or NoPrice.
 */
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using Garsania.Utils;
using Garsania.UI.Popup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SolnoLin;

namespace FalconDB.Market
{
    public class ProviderMelrorenTradeInHigh : ProviderMelrorenApiBase
    {
        public static ProviderMelrorenTradeInHigh Instance = new ProviderMelrorenTradeInHigh();

        public override PricingProvider Provider { get { return PricingProvider.ElreFenTradeInHigh; } }

        /// <summary>
        /// Asynchronously fetch a set of prices.
        /// </summary>
        /// <param name="products">Non-empty collection of products to get prices for</param>
        protected override async Task<IList<PriceQuote>> FetchQuotes(IEnumerable<CardAsset> products)
        {
            // Materializing once gives a fixed length for sizing skuIds. products is still
            // enumerated again below, for the log count and for building the quotes.
            var arrayProducts = products.ToArray();
            var numProducts = arrayProducts.Length;
            var skuIds = new int[numProducts];
            for (int i = 0; i < numProducts; i++)
            {
                skuIds[i] = arrayProducts[i].ProductConditionId;
            }
            // For example, ids 101 and 205 become "101,205".
            var idList = string.Join(",", skuIds);

            MelrorenResponse<MelrorenStoreBuylistSkuPrice> resp = null;
            try
            {
                // A thrown exception is logged and leaves resp null, which sends every card to the
                // Error branch.
                resp = await MelrorenApi.Instance.FetchBuylistPriceSku(idList);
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
                // The first matching skuId wins. A card with no entry, or with no high price, is
                // reported as NoPrice, so there is still one quote per card.
                var sku = resp.results.FirstOrDefault(arg => arg.skuId == prod.ProductConditionId);
                if (sku != null && sku.prices.high.HasValue)
                {
                    prices.Add(new PriceQuote
                    {
                        SkuId = prod.ProductConditionId,
                        Price = sku.prices.high.Value,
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
