/*
 * Wrapper object holding a sequence of delivery addresses.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class UserDeliveryAddressPayload
    {
        public IEnumerable<DeliveryAddress> DeliveryAddresses { get; set; }
    }
}
