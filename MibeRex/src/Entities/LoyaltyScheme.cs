/*
 * Names a loyalty scheme and holds the membership belonging to it.
 */
namespace MibeRex.Entities
{
	public class LoyaltyScheme
	{
        public long Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public LoyaltyMembership Membership { get; set; }
    }
}
