namespace SolnoLin.Model
{
    /// <summary>
    /// Open is zero and so is the default; Closed covers finished orders.
    /// </summary>
    public enum ApiOrderType
    {
        /// <summary>
        /// Orders that are either processing, or for pickup
        /// </summary>
        Open,

        /// <summary>
        /// Orders that are closed; packing status is Delivered or Cancelled, or pickup status is PickedUp or Cancelled
        /// </summary>
        Closed
    }
}
