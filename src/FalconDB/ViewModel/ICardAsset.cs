namespace FalconDB.ViewModel
{
    /// <summary>
    /// Defines a set of properties to adequately describe a card/printing in a collection/deck (i.e. an instance of a card)
    /// </summary>
    /// <remarks>
    /// In some places in the code, the term "asset" is used to describe the actual card printing, which due to CSV
    /// formatting is designed around a asset rather than a card. It's a bit of a difference in terms, with assets being the
    /// actual physical printing that owns its own serial/quantity, and a card being the logical description of the card text
    /// and properties.
    /// </remarks>
    public interface ICardAsset
    {
        /// <summary>
        /// Per the remarks, quantity belongs to each asset, the physical printing, not to the
        /// logical card.
        /// </summary>
        int ProductConditionId { get; set; }

        int PrintingId { get; set; }

        int Quantity { get; set; }
    }
}
