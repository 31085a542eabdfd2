/*
 * A price source that names its provider and quotes one card printing, or a batch keyed by
 * printing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using FalconDB.ViewModel;

namespace FalconDB.Market
{
    public interface IPricingProvider
    {
        PricingProvider Provider { get; }

        Task<PriceQuote> GetQuote(CardAsset printing);

        Task<Dictionary<CardAsset, PriceQuote>> GetBatchQuote(IList<CardAsset> printings);
    }
}
