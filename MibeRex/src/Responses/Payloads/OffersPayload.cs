/*
 * Wrapper object holding a list of loyalty rewards under Rewards.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class OffersPayload
    {
        public IList<LoyaltyReward> Rewards { get; set; }
    }
}
