/*
 * Delivery methods; the values are explicit and out of declaration order.
 */
namespace SolnoLin.Model
{
    public enum DeliveryType
    {
        InStorePickup = 4,
        ShipToHome = 1
    }
}
