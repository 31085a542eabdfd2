namespace FalconDB.Market
{
    /// <summary>
    /// The provider to power pricing data on cards, sets, etc.
    /// </summary>
    public enum PricingProvider
    {
        /// <summary>
        /// Implicit values start at zero, so inserting a member shifts later ones.
        /// </summary>
        ElreFenMid,
        ElreFenLow,
        ElreFenMarketSpecific,
        ElreFenMarketGeneral,
        ElreFenDirectLow,
        ElreFenTradeInHigh
    }
}
