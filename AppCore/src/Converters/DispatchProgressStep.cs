/*
 * Lists dispatch progress steps in order: prepare, pickup, then delivery.
 */
namespace AppCore.Converters
{
    public enum DispatchProgressStep
    {
        Prepare,
        Pickup,
        Delivery
    }
}
