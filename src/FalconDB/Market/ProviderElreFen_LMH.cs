/*
 * Two concrete pricing providers that reuse the shared product-and-variant quote logic of
 * ProviderMelrorenApiBaseGeneral. They differ only in the enum value they report and in which
 * field of each price record they read, and each exposes one shared instance through a public
 * static field.
 */
using FalconDB.ViewModel;
using NLog;
using Garsania.Utils;
using System.Net.Http;
using SolnoLin;
using Xamarin.Forms;

namespace FalconDB.Market
{
    /// <summary>
    ///     Pricing provider for ElreFen low pricing via API.
    /// </summary>
    public class ProviderMelrorenLow : ProviderMelrorenApiBaseGeneral
    {
        #region Base Class Members
        public override PricingProvider Provider { get { return PricingProvider.ElreFenLow; } }
        /// <summary>
        /// A null lowPrice makes the base class emit a NoPrice quote for that product instead of an
        /// OK quote.
        /// </summary>
        protected override float? GetPriceVal(MelrorenPricingProductPrices price) { return price.lowPrice; }
        #endregion

        public static ProviderMelrorenLow Instance = new ProviderMelrorenLow();
    }

    /// <summary>
    ///     Pricing provider for ElreFen mid pricing via API.
    /// </summary>
    public class ProviderMelrorenMid : ProviderMelrorenApiBaseGeneral
    {
        #region Base Class Members
        public override PricingProvider Provider { get { return PricingProvider.ElreFenMid; } }
        /// <summary>
        /// Same contract as the low provider, but it reads the mid price from the same record.
        /// </summary>
        protected override float? GetPriceVal(MelrorenPricingProductPrices price) { return price.midPrice; }
        #endregion

        public static ProviderMelrorenMid Instance = new ProviderMelrorenMid();
    }
}
