using FalconDB.ViewModel;
using Newtonsoft.Json;

namespace FalconDB.Market
{
    /// <summary>
    /// Prices with the direct-low price field from the general MELROREN pricing response.
    /// </summary>
    public class ProviderMelrorenDirectLow : ProviderMelrorenApiBaseGeneral
    {
        public static ProviderMelrorenDirectLow Instance = new ProviderMelrorenDirectLow();

        public override PricingProvider Provider { get { return PricingProvider.ElreFenDirectLow; } }
        protected override float? GetPriceVal(SolnoLin.MelrorenPricingProductPrices price)
        {
            return price.directLowPrice;
        }

        public ProviderMelrorenDirectLow()
        {
        }
    }
}
