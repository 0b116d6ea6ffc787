/*
 * One delivery's state, driver name and phone, delivery service and string id; DeliveryStatus
 * holds a sequence of them.
 */
namespace MibeRex.Entities
{
    public class Delivery
    {
        public DeliveryState Status { get; set; }
        public string DriverName { get; set; }
        public string DriverPhoneNumber { get; set; }
        public string DeliveryService { get; set; }
        public string  Id { get; set; }

    }
}
