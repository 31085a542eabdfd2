/*
 * Gives pricing providers a shared quote cache and a batching front end. GetBatchQuote collects
 * the requested products whose ProductConditionId has no cached quote and asks the subclass's
 * FetchQuotes for them in one or more batches. It stores every non-error quote, then answers each
 * requested product from the cache. GetQuote sends a single product through the same path, and the
 * cache lives in instance fields, so each provider object keeps its own quotes across calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using FalconDB.ViewModel;
using NLog;

namespace FalconDB.Market
{
    public abstract class ProviderMelrorenApiBase : IPricingProvider
    {
        public const int FETCH_BATCH_LIMIT = 100; //ie, MELROREN lets us load up to this many in a batch

        public readonly static TimeSpan CACHE_EXPIRE_SPAN = TimeSpan.FromHours(12);

        protected static NLog.Logger Log = LogManager.GetCurrentClassLogger();

        protected readonly ConcurrentDictionary<int, Task<PriceQuote>> _fetchingQuoteTasks = new ConcurrentDictionary<int, Task<PriceQuote>>();
        /// <summary>
        /// Written under quote.SkuId and read under ProductConditionId, so a fetched quote is only
        /// found again when the provider returns that id as its SkuId. This class only adds or
        /// replaces entries.
        /// </summary>
        protected readonly ConcurrentDictionary<int, PriceQuote> _cachedQuotes = new ConcurrentDictionary<int, PriceQuote>();

        protected ProviderMelrorenApiBase()
        {
        }

        public abstract PricingProvider Provider { get; }

        protected abstract Task<IList<PriceQuote>> FetchQuotes(IEnumerable<CardAsset> products);

        public async Task<PriceQuote> GetQuote(CardAsset printing)
        {
            // GetBatchQuote puts every requested product in its result, so this lookup finds
            // either a cached quote or an error quote.
            Dictionary<CardAsset, PriceQuote> results = await GetBatchQuote(new List<CardAsset>() { printing });
            PriceQuote retVal = null;
            results.TryGetValue(printing, out retVal);
            return retVal;
        }

        public virtual async Task<Dictionary<CardAsset, PriceQuote>> GetBatchQuote(IList<CardAsset> printings)
        {
            // group queries into batch by condition/language/variant
            Dictionary<int, CardAsset> printingsToQuery = new Dictionary<int, CardAsset>();
            foreach (CardAsset p in printings)
            {
                // if there is no cached quote, add to lookup list
                if (!_cachedQuotes.ContainsKey(p.ProductConditionId) && !printingsToQuery.ContainsKey(p.ProductConditionId))
                {
                    printingsToQuery.Add(p.ProductConditionId, p);
                }
            }

            if (printingsToQuery.Count > 0)
            {
                // retrieve quotes
                List<PriceQuote> quotes = null;
                // Above the limit the values are handed to Partition with FETCH_BATCH_LIMIT and
                // each batch is awaited in turn; a batch that returns null is skipped rather than
                // ending the call.
                if (printingsToQuery.Count > FETCH_BATCH_LIMIT)
                {
                    // split the query into batches
                    quotes = new List<PriceQuote>();
                    IEnumerable<IEnumerable<CardAsset>> partitioned = printingsToQuery.Values.Partition(FETCH_BATCH_LIMIT);
                    foreach (IEnumerable<CardAsset> partition in partitioned)
                    {
                        IList<PriceQuote> partialQuotes = await FetchQuotes(partition);
                        if (partialQuotes != null)
                        {
                            quotes.AddRange(partialQuotes);
                        }
                    }
                }
                else
                {
                    quotes = new List<PriceQuote>(await FetchQuotes(printingsToQuery.Values));
                }

                // put any new quotes into the cache
                foreach (PriceQuote quote in quotes)
                {
                    // do not cache quotes that has an error
                    if (quote.PriceStatus != PriceQuote.Status.Error)
                    {
                        _cachedQuotes.AddOrUpdate(quote.SkuId, (skuId) => { return quote; }, (skuId, oldQuote) => { return quote; });
                    }
                }
            }

            // now coalesce the cache back to the original set
            Dictionary<CardAsset, PriceQuote> retVal = new Dictionary<CardAsset, PriceQuote>();
            foreach (CardAsset p in printings)
            {
                // add the quote, or add a nonexistent quote
                PriceQuote quote = null;
                if (_cachedQuotes.TryGetValue(p.ProductConditionId, out quote))
                {
                    retVal.Add(p, quote);
                }
                else
                {
                    PriceQuote errorQuote = new PriceQuote() { PriceStatus = PriceQuote.Status.Error };
                    retVal.Add(p, errorQuote);
                }
            }

            return retVal;
        }
    }
}
