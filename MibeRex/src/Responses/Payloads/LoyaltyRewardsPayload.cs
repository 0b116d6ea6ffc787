/*
 * Wrapper object holding a sequence of loyalty rewards.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class LoyaltyRewardsPayload
    {
        public IEnumerable<LoyaltyReward> Rewards { get; set; }
    }
}
