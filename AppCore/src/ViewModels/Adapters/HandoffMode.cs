using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// A handoff choice for a manual-fire order: the delivery mode together with the restaurant
    /// whose labels describe it.
    /// </summary>
    public class HandoffMode
    {
        public HandoffMode(DeliveryMode mode, Restaurant restaurant)
        {
            Mode = mode;
            Restaurant = restaurant;
        }

        public DeliveryMode Mode { get; }

        public Restaurant Restaurant { get; }
    }
}
