/*
 * Wrapper object holding a sequence of order statuses.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class RecentOrdersPayload
    {
        public IEnumerable<OrderStatus> Orders { get; set; }
    }
}
