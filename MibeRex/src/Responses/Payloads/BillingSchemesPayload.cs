/*
 * Wrapper object holding a sequence of billing schemes.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class BillingSchemesPayload
    {
        public IEnumerable<BillingScheme> BillingSchemes { get; set; }
    }
}
