/*
 * Groups a loyalty membership's id, description and number with its current balance and the
 * rewards attached to it.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
	public class LoyaltyMembership
	{
        public long Id { get; set; }
        public string Description { get; set; }
        public string MembershipNumber { get; set; }
        public LoyaltyBalance Balance { get; set; }
        public IList<LoyaltyReward> Rewards { get; set; }
    }
}
