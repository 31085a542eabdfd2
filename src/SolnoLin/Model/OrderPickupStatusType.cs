/*
 * Pickup stages of an order, from Received to PickedUp or Canceled, with 0 as Unknown.
 */
namespace SolnoLin.Model
{
    public enum OrderPickupStatusType 
    {
        Unknown = 0,
        Received = 1,
        Pulling = 2,
        ReadyForPickup = 3,
        PickedUp = 4,
        Canceled = 5
    }
}
