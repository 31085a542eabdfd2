using FalconDB.ViewModel;
using Newtonsoft.Json;

namespace FalconDB.Market
{
    /// <summary>
    /// Prices with the market price field from the general MELROREN pricing response.
    /// </summary>
    public class ProviderMelrorenMarketGeneral : ProviderMelrorenApiBaseGeneral
    {
        public static ProviderMelrorenMarketGeneral Instance = new ProviderMelrorenMarketGeneral();

        public override PricingProvider Provider { get { return PricingProvider.ElreFenMarketGeneral; } }
        protected override float? GetPriceVal(SolnoLin.MelrorenPricingProductPrices price)
        {
            return price.marketPrice;
        }

        public ProviderMelrorenMarketGeneral()
        {
        }
    }
}
