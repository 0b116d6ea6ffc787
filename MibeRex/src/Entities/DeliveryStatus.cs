/*
 * Wraps a sequence of Delivery records.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class DeliveryStatus
    {
        public IEnumerable<Delivery> Deliveries { get; set; }
    }
}
