/*
 * Splits loyalty rewards into two lists: those not yet applied and those already applied.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.Data.Entities
{
    public class LoyaltyRewardsSelection
    {
        public IList<LoyaltyReward> UnAppliedLoyaltyRewards { get; set; }
        public IList<LoyaltyReward> AppliedLoyaltyRewards { get; set; }
    }
}
