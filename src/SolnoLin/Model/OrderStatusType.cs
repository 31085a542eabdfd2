/*
 * Shipping stages of an order, from Processing to Delivered or Cancelled, with 0 as Unknown.
 */
namespace SolnoLin.Model
{
    public enum OrderStatusType
    {
        Unknown = 0,
        Processing = 1,
        ReadyToShip = 2,
        Shipped = 3,
        Delivered = 4,
        Cancelled = 5
    }
}
