/*
 * Whether delivery is possible, plus a message to go with it.
 */
namespace MibeRex.Entities
{
    public class DeliveryAvailability
    {
        public bool CanDeliver { get; set; }
        public string Message { get; set; }
    }
}
