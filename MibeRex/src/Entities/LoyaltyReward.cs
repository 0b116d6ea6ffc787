/*
 * Describes one loyalty reward tied to a membership by MembershipId, with display text,
 * availability flags and optional limits.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
	public class LoyaltyReward
	{
        public long MembershipId { get; set; }
        public string Reference { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Value, RewardId, ValidMinutes and QuantityAvailable are nullable, so an absent field
        /// stays null instead of becoming zero.
        /// </summary>
        public decimal? Value { get; set; }
        public IList<int> Items { get; set; }
        public bool Applied { get; set; }
        public long? RewardId { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public int? ValidMinutes { get; set; }
        public string FinePrint { get; set; }
        public bool AvailableOnline { get; set; }
        public bool AvailableOffline { get; set; }
        public float? QuantityAvailable { get; set; }
    }
}
