/*
 * Plain data holder for a basket: its product lines, money figures (subtotal, tax, tip and
 * suggested tip, coupon and other discounts, handoff charge, total), timing, delivery and order
 * modes, delivery address, applied rewards, coupon, custom fields, upsell flags and validation
 * messages.
 */
using System;
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class Basket
    {
        public string Id { get; set; }
        public IList<BasketProduct> Products { get; set; }
        /// <summary>
        /// Nullable, so a basket can carry no requested time at all, unlike EarliestReadyTime.
        /// </summary>
        public DateTime? TimeWanted { get; set; }
        public decimal SubTotal { get; set; }
        public decimal SalesTax { get; set; }
        public decimal Total { get; set; }
        public decimal Tip { get; set; }
        public decimal SuggestedTipAmount { get; set; }
        public decimal SuggestedTipPercentage { get; set; }
        public decimal CouponDiscount { get; set; }
        public decimal Discount { get; set; }
        public bool VendorOnline { get; set; }
        public long VendorId { get; set; }
        public DeliveryMode DeliveryMode { get; set; }
        public DateTime EarliestReadyTime { get; set; }
        public int LeadTimeEstimateMinutes { get; set; }
        public OrderMode Mode { get; set; }
        public TimeMode TimeMode { get; set; }
        public DeliveryAddress DeliveryAddress { get; set; }
        public IList<LoyaltyReward> AppliedRewards { get; set; }
        public string ContactNumber { get; set; }
        public IList<TaxResult> Taxes { get; set; }
        public IList<CustomField> CustomFields { get; set; }
        public bool IsUpsellEnabled { get; set; }
        public bool WasUpsold { get; set; }
        public IList<ValidationMessage> ValidationMessages { get; set; }
        public decimal CustomerHandoffCharge { get; set; }
        public bool AllowsTip { get; set; }
        public Coupon Coupon { get; set; }
    }
}
