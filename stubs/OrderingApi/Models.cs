// Stand-in for the ordering web API's records: the seed file's shape and the baskets, orders and users the server keeps.
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace OrderingApi
{
    public class Seed
    {
        public JsonObject Brand { get; set; }
        public string ImagePath { get; set; }
        public JsonArray Disclaimers { get; set; }
        public List<JsonObject> Products { get; set; }
        public List<Vendor> Restaurants { get; set; }
        public List<JsonObject> BillingSchemes { get; set; }
        public List<GiftCard> GiftCards { get; set; }
        public List<CouponOffer> Coupons { get; set; }
        public LoyaltyProgram Loyalty { get; set; }
        public List<User> Users { get; set; }
    }

    // A restaurant: what the API shows of it, plus what the server needs to price and check orders there.
    public class Vendor
    {
        public JsonObject Restaurant { get; set; }
        public decimal TaxRate { get; set; }
        public int LeadTimeMinutes { get; set; }
        public string DeliveryService { get; set; }
        public string DriverName { get; set; }
        public string DriverPhoneNumber { get; set; }
        public List<string> DeliveryZips { get; set; }
        public List<long> BillingSchemes { get; set; }
        public List<OpeningHours> Calendars { get; set; }
        public List<CustomField> CustomFields { get; set; }
        public List<UpsellOffer> Upsell { get; set; }
        public List<JsonObject> Menu { get; set; }

        public long Id => (long)Restaurant["id"];
        public string Name => (string)Restaurant["name"];
        public bool Flag(string name) => Restaurant[name]?.GetValue<bool>() ?? false;
        public decimal Amount(string name) => Restaurant[name]?.GetValue<decimal>() ?? 0;
        public bool SupportsTimeMode(string mode) => Restaurant["supportedtimemodes"].AsArray().Any(m => (string)m == mode);
        public IEnumerable<long> ProductIds => Menu.SelectMany(c => c["products"].AsArray().Select(p => (long)p));

        public bool SupportsMode(string mode)
        {
            switch (mode)
            {
                case "pickup": return Flag("canpickup");
                case "delivery": return Flag("candeliver");
                case "curbside": return Flag("supportscurbside");
                case "dispatch": return Flag("supportsdispatch");
                case "drivethru": return Flag("supportsdrivethru");
                case "dinein": return Flag("supportsdinein");
                default: return false;
            }
        }
    }

    public class OpeningHours
    {
        public string Type { get; set; }
        public string Open { get; set; }
        public string Close { get; set; }
    }

    public class UpsellOffer
    {
        public string Title { get; set; }
        public List<long> Items { get; set; }
    }

    public class GiftCard
    {
        public string Number { get; set; }
        public string Pin { get; set; }
        public decimal Balance { get; set; }
    }

    public class CouponOffer
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public decimal Percent { get; set; }
        public decimal Amount { get; set; }
        public decimal MinimumSubtotal { get; set; }
    }

    public class LoyaltyProgram
    {
        public List<LoyaltySchemeInfo> Schemes { get; set; }
        public List<RewardOffer> Rewards { get; set; }
        public List<Membership> Memberships { get; set; }
    }

    public class LoyaltySchemeInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public class RewardOffer
    {
        public string Reference { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public decimal Value { get; set; }
        public decimal Points { get; set; }
        public string FinePrint { get; set; }
    }

    public class Membership
    {
        public long Id { get; set; }
        public long SchemeId { get; set; }
        public string MembershipNumber { get; set; }
        public decimal Balance { get; set; }
        public string Owner { get; set; }
    }

    public class User
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public string ContactNumber { get; set; }
        public List<string> Tokens { get; set; } = new List<string>();
        public ContactOptions ContactOptions { get; set; } = new ContactOptions();
        public string ContactDetails { get; set; }
        public List<DeliveryAddress> DeliveryAddresses { get; set; } = new List<DeliveryAddress>();
        public List<SavedAccount> BillingAccounts { get; set; } = new List<SavedAccount>();
        public List<Fave> Faves { get; set; } = new List<Fave>();
        public List<FaveLocation> FaveLocations { get; set; } = new List<FaveLocation>();
    }

    public class ContactOptions
    {
        public bool OptIn { get; set; }
        public bool Upsell { get; set; }
        public bool EmailReceipts { get; set; }
        public bool FollowUps { get; set; }
    }

    public class DeliveryAddress
    {
        public long Id { get; set; }
        public string Building { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string SpecialInstructions { get; set; }
        public string PhoneNumber { get; set; }
    }

    // A card kept on a user's account; the gift card's number stays on the server to look up its balance.
    public class SavedAccount
    {
        public long AccountId { get; set; }
        public long SchemeId { get; set; }
        public string AccountType { get; set; }
        public string CardType { get; set; }
        public string CardSuffix { get; set; }
        public string Description { get; set; }
        public string Expiration { get; set; }
        public string CardNumber { get; set; }
    }

    public class Fave
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string VendorName { get; set; }
        public bool Disabled { get; set; }
        [JsonIgnore] public long VendorId { get; set; }
        [JsonIgnore] public string DeliveryMode { get; set; }
        [JsonIgnore] public List<BasketProduct> Products { get; set; }
    }

    public class FaveLocation
    {
        public long Id { get; set; }
        public long VendorId { get; set; }
        public string VendorName { get; set; }
    }

    public class CustomField
    {
        public long Id { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public bool IsRequired { get; set; }
        public string ValidationRegex { get; set; }
        public string Scope { get; set; }
    }

    public class TaxResult
    {
        public string Label { get; set; }
        public decimal Tax { get; set; }
    }

    public class Coupon
    {
        public string CouponCode { get; set; }
        public string Description { get; set; }
        [JsonIgnore] public CouponOffer Offer { get; set; }
    }

    public class BasketProduct
    {
        public long Id { get; set; }
        public long ProductId { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public decimal BaseCost { get; set; }
        public decimal TotalCost { get; set; }
        public string SpecialInstructions { get; set; }
        public List<BasketChoice> Choices { get; set; } = new List<BasketChoice>();
        public string Recipient { get; set; }
    }

    public class BasketChoice
    {
        public long Id { get; set; }
        public long OptionId { get; set; }
        public string Name { get; set; }
        public int Metric { get; set; }
        public decimal Indent { get; set; }
        public decimal Cost { get; set; }
        public int Quantity { get; set; }
        public List<ChoiceField> CustomFields { get; set; } = new List<ChoiceField>();
    }

    public class ChoiceField
    {
        [JsonPropertyName("fieldid")] public long FieldId { get; set; }
        [JsonPropertyName("value")] public string Value { get; set; }
    }

    public class Basket
    {
        public string Id { get; set; }
        public long VendorId { get; set; }
        public List<BasketProduct> Products { get; set; } = new List<BasketProduct>();
        public DateTime? TimeWanted { get; set; }
        public DateTime EarliestReadyTime { get; set; }
        public int LeadTimeEstimateMinutes { get; set; }
        public string TimeMode { get; set; } = "asap";
        public decimal SubTotal { get; set; }
        public decimal SalesTax { get; set; }
        public decimal Total { get; set; }
        public decimal Tip { get; set; }
        public decimal SuggestedTipAmount { get; set; }
        public decimal SuggestedTipPercentage { get; set; }
        public decimal CouponDiscount { get; set; }
        public decimal Discount { get; set; }
        public decimal CustomerHandoffCharge { get; set; }
        public List<TaxResult> Taxes { get; set; } = new List<TaxResult>();
        public bool VendorOnline { get; set; }
        public string DeliveryMode { get; set; } = "pickup";
        public string Mode { get; set; } = "OrderAhead";
        public DeliveryAddress DeliveryAddress { get; set; }
        public string ContactNumber { get; set; }
        public List<JsonObject> AppliedRewards { get; set; } = new List<JsonObject>();
        public Coupon Coupon { get; set; }
        public List<CustomField> CustomFields { get; set; } = new List<CustomField>();
        public bool IsUpsellEnabled { get; set; }
        public bool WasUpsold { get; set; }
        public List<JsonObject> ValidationMessages { get; set; } = new List<JsonObject>();
        public bool AllowsTip { get; set; }
        [JsonIgnore] public User User { get; set; }
        [JsonIgnore] public bool Submitted { get; set; }
        [JsonIgnore] public string EditsOrderId { get; set; }
        [JsonIgnore] public decimal RewardPoints { get; set; }
    }

    public class OrderProduct
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public decimal TotalCost { get; set; }
        public string SpecialInstructions { get; set; }
        public List<OrderChoice> Choices { get; set; }
    }

    public class OrderChoice
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
    }

    public class Delivery
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public string DriverName { get; set; }
        public string DriverPhoneNumber { get; set; }
        public string DeliveryService { get; set; }
        /// <summary>
        /// Step indexes DeliverySteps and moves on only when the delivery status is polled, unlike
        /// a live courier service, whose status follows the actual trip.
        /// </summary>
        [JsonIgnore] public int Step { get; set; }
    }

    public class Order
    {
        public string Id { get; set; }
        public string OloId { get; set; }
        [JsonPropertyName("orderref")] public string OrderReference { get; set; }
        public string ApiReference { get; set; }
        public string Status { get; set; }
        public string ArrivalStatus { get; set; }
        public bool IsEditable { get; set; }
        public bool HasOloPass { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal CustomerHandoffCharge { get; set; }
        public List<TaxResult> Taxes { get; set; }
        public DateTime? TimePlaced { get; set; }
        public DateTime? ReadyTime { get; set; }
        public string TimeMode { get; set; }
        public string VendorName { get; set; }
        public long VendorId { get; set; }
        public string DeliveryMode { get; set; }
        public string Mode { get; set; }
        public DeliveryAddress DeliveryAddress { get; set; }
        public List<CustomField> CustomFields { get; set; }
        public List<OrderProduct> Products => Lines.Select(l => new OrderProduct
        {
            Name = l.Name,
            Quantity = l.Quantity,
            TotalCost = l.TotalCost,
            SpecialInstructions = l.SpecialInstructions,
            Choices = l.Choices.Select(c => new OrderChoice { Name = c.Name, Quantity = c.Quantity }).ToList()
        }).ToList();
        [JsonIgnore] public List<BasketProduct> Lines { get; set; }
        [JsonIgnore] public User User { get; set; }
        [JsonIgnore] public string GuestFirstName { get; set; }
        [JsonIgnore] public string GuestLastName { get; set; }
        [JsonIgnore] public string GuestEmail { get; set; }
        [JsonIgnore] public string ContactNumber { get; set; }
        [JsonIgnore] public decimal Tip { get; set; }
        [JsonIgnore] public List<JsonNode> Payments { get; set; }
        [JsonIgnore] public List<Delivery> Deliveries { get; set; } = new List<Delivery>();
    }
}
