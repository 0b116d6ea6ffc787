/*
 * A coupon code with its description; Basket carries one.
 */
namespace MibeRex.Entities
{
    public class Coupon
    {
        public string CouponCode { get; set; }
        public string Description { get; set; }
    }
}
