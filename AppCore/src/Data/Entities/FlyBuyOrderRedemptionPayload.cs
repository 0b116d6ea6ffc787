/*
 * Pairs a FlyBuy customer token with an order identifier for one redemption request.
 */
namespace AppCore.Data.Entities
{
    public class FlyBuyOrderRedemptionPayload
    {
        public string FlyBuyCustomerToken { get; set; }
        public string OrderId { get; set; }
    }
}
