namespace FalconUI.UI.MainView
{
    /// <summary>
    /// The list of Tabs in the Falcon main view
    /// </summary>
    /// <remarks>
    /// NOTE: DO NOT REORDER. Unused values can be kept for now in case they are needed in the future
    /// </remarks>
    public enum ViewTab
    {
        /// <summary>
        /// Values are implicit from zero in this order, hence the reorder warning.
        /// </summary>
        Shop,
        Scan,
        Collection,
        Sell,
        You
    }
}
