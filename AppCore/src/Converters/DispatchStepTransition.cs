/*
 * Names the two dispatch step transitions: prepare-to-pickup and pickup-to-delivery.
 */
namespace AppCore.Converters
{
    public enum DispatchStepTransition
    {
        PrepareToPickup,
        PickupToDelivery
    }
}
