/*
 * Describes a stored payment account: its id, account and card type, card suffix, description,
 * expiry as a string and a nested balance.
 */
namespace MibeRex.Entities
{
    public class BillingAccount
    {
        public long AccountId { get; set; }
        public string AccountType { get; set; }
        public string CardType { get; set; }
        public string CardSuffix { get; set; }
        public string Description { get; set; }
        public string Expiration { get; set; }
        public BillingBalance Balance { get; set; }
    }
}
