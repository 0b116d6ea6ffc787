/*
 * Wrapper object holding a sequence of loyalty schemes.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class LoyaltySchemesPayload
    {
        public IEnumerable<LoyaltyScheme> Schemes { get; set; }
    }
}
