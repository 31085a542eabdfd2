using System.Collections.Generic;
using System.Threading.Tasks;
using FalconDB.Market;
using FalconDB.ViewModel;
using FalconUI.Utils;

namespace FalconUI.Services
{
    /**
     * Service that provides card prices from any pricing provider.
     */
    public static class PricingService
    {
        /**
         * Given a card asset, return a price quote.
         * 
         * If fill is true, update the CardAsset object.
         */
        public static Task<PriceQuote> FetchPriceForCard(CardAsset card, bool fill = false)
        {
            return FetchPriceForCard(card, Settings.PricingProvider, fill);
        }

        public static async Task<PriceQuote> FetchPriceForCard(CardAsset card, PricingProvider pricingProvider, bool fill = false)
        {
            var provider = PricingProviderFactory.GetProvider(pricingProvider);
            var quote = await provider.GetQuote(card);

            // A null quote leaves the card unchanged even when fill is true.
            if (quote != null)
            {
                if (fill)
                {
                    card.UpdatePrice(quote);
                }
            }

            return quote;
        }

        /**
         * Given a collection of card assets, return a list of price quotes.
         * 
         * If fill is true, update each CardAsset object in the collection.
         */
        public static Task<Dictionary<CardAsset, PriceQuote>> FetchPricesForCardList(IList<CardAsset> cardList, bool fill = false)
        {
            return FetchPricesForCardList(cardList, Settings.PricingProvider, fill);
        }
                
        public static async Task<Dictionary<CardAsset, PriceQuote>> FetchPricesForCardList(IList<CardAsset> cardList, PricingProvider pricingProvider, bool fill = false)
        {
            if (fill)
            {
                // Every card is first reset to an empty quote, so cards the batch leaves out do
                // not keep a stale price.
                var unloadedQuote = new PriceQuote();

                foreach (var card in cardList)
                {
                    card.UpdatePrice(unloadedQuote);
                }
            }

            var provider = PricingProviderFactory.GetProvider(pricingProvider);
            var quoteMap = await provider.GetBatchQuote(cardList);

            // A null or empty map skips filling, leaving every card with the empty quote set
            // above.
            if (fill && quoteMap != null && quoteMap.Count > 0)
            {
                foreach(var card in cardList)
                {
                    // Only cards present in the map are filled; the rest keep the empty quote.
                    if (quoteMap.ContainsKey(card))
                    {
                        card.UpdatePrice(quoteMap[card]);
                    }
                }
            }

            return quoteMap;
        }        
    }
}
