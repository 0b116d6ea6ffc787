/*
 * Contract for the app's single working basket, exposed as CurrentBasket and changed through
 * awaited calls. A basket is created for a restaurant, optionally with a handoff, or rebuilt from
 * a past order or a fave. Products, tip, coupons, custom fields, wanted time, order mode and
 * loyalty rewards are then adjusted, ValidateBasket checks it, and BuildOrderSubmission hands back
 * a builder for submitting. WarningSemaphore is a shared SemaphoreSlim exposed so callers can
 * coordinate with one another.
 */
using MibeRex;
using MibeRex.Entities;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AppCore.Data.Entities;
using AppCore.ViewModels.Adapters;

namespace AppCore.Services
{
    public interface IBasketService
    {
        Basket CurrentBasket { get; }
        SemaphoreSlim WarningSemaphore { get; }

        /// <summary>
        /// An omitted mode becomes default(OrderMode), the enum's zero value, not any specific
        /// mode.
        /// </summary>
        Task CreateBasket(long restaurantId, OrderMode mode = default(OrderMode));
        Task CreateBasketWithHandOff(long restaurantId, OrderMode mode = default(OrderMode));
        Task CreateBasketFromOrder(string orderId);
        Task CreateBasketFromFave(long faveId);

        Task EditOrder(string orderId);
        /// <summary>
        /// Options, special instructions, custom fields and recipient name are optional and default
        /// to null.
        /// </summary>
        Task AddProductToBasket(long restaurantId, long productId, int quantity, IList<OptionSelectionItem> options = null, string specialInstructions = null, IList<CustomFieldValue> customFields = null, string recipientName = null);
        Task AddScannedProductToBasket(string code, long restaurantId);
        /// <summary>
        /// Targets an existing line by basketProductId; unlike AddProductToBasket, options and
        /// special instructions must be passed explicitly.
        /// </summary>
        Task UpdateBasketProduct(long basketProductId, long productId, int quantity, IList<OptionSelectionItem> options, string specialInstructions, IList<CustomFieldValue> customFields = null, string recipientName = null);
        Task RemoveBasketProduct(long basketProductId);
        Task SetTip(decimal amount);
        Task ApplyCoupon(string couponCode);
        Task RemoveCoupon();
        Task<Fave> SaveOrderAsFavorite(string orderId, string name);
        Task<IList<BillingScheme>> GetBillingSchemes();
        Task<BillingScheme> GetBillingScheme(long id);
        Task<BillingBalance> GetCardBalance(long id, string cardNumber, string pin = null);
        Task<BinValidation> CheckCardPinRequired(long billingSchemeId, string cardNumber);
        IOrderSubmissionBuilder BuildOrderSubmission();
        Task SetWantedTime(System.DateTime localWantedTime);
        Task SetWantedAsap();
        Task SetWantedManualFire();
        Task SetPickupMode();
        Task SetCurbsideMode();
        Task SetDriveThruMode();
        Task SetDineInMode();
        Task SetDeliveryMode(DeliveryAddress deliveryAddress);
        Task SetDispatchMode(DeliveryAddress deliveryAddress);
        Task SetCustomField(long customFieldId, string customFieldValue);
        Task RemoveCustomField(long customFieldId);
        void CloseBasket();
        /// <summary>
        /// Both flags default to true, so a bare call validates with Pos and checks upsells.
        /// </summary>
        Task<BasketValidation> ValidateBasket(bool validateWithPos = true, bool checkUpsells = true);
        Task<IList<LoyaltyScheme>> GetLoyaltySchemes();
        Task<IList<LoyaltyScheme>> CreateLoyaltyMembership(long schemeId, string membershipNumber);
        Task<IList<LoyaltyReward>> GetQualifyingLoyaltyRewards(long membershipId);
        Task<IList<LoyaltyReward>> GetAppliedLoyaltyRewards(long membershipId);
        /// <summary>
        /// Rewards to apply are identified by strings, rewards to remove by longs.
        /// </summary>
        Task ModifyRewards(long membershipId, List<string> rewardsToApply, List<long> rewardsToUnApply);
        Task RemoveAllRewards();
        Task AddUpsells(IList<BindableUpsellItem> items);

        /// <summary>
        /// Transfers the current basket from one vendor to another
        /// </summary>
        /// <returns>The transfer.</returns>
        /// <param name="toVendorId">To vendor identifier.</param>
        Task<BasketTransferResult> Transfer(long toVendorId);

        Task ApplyOffer(LoyaltyReward offer, long restaurantId);
        Task RefreshBasket();
    }
}
