/*
 * Shows one loyalty offer and applies it to the basket. Init turns the offer's JSON string back
 * into a LoyaltyReward and stores the vendor id. ApplyOfferCommand then picks one of three basket
 * updates, depending on whether rewards or a coupon are already applied, and runs it off the UI
 * thread through SafeOperation. On success it opens the vendor menu for the same vendor.
 * ApplyingOffer is the flag tied to the loading text in GetLoadingIndicatorBindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
    public class OfferDetailsViewModel : ViewModelBase
    {
        readonly IMvxJsonConverter _jsonConverter;

        public OfferDetailsViewModel(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService, 
            IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine,
            IMvxJsonConverter jsonConverter) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _jsonConverter = jsonConverter;
        }

        public void Init(NavigationParameters parameters)
        {
            try
            {
                // A null result from deserialization is turned into an exception below, so both
                // bad JSON and a null offer end in InitResultError rather than InitResultSuccess.
                Offer = _jsonConverter.DeserializeObject<LoyaltyReward>(parameters.Offer);
                VendorId = parameters.VendorId;
                if (Offer == null)
                    throw new Exception("Invalid offer passed to OfferDetailsViewModel");

                InitResultSuccess();
            }
            catch (Exception ex)
            {
                InitResultError(ex);
            }
        }

        public long VendorId { get; set; }

        private bool _applyingOffer;
        public bool ApplyingOffer
        {
            get => _applyingOffer;
            set
            {
                _applyingOffer = value;
                RaisePropertyChanged(() => ApplyingOffer);
            }
        }

        private LoyaltyReward _offer;
        public LoyaltyReward Offer
        {
            get => _offer;
            private set
            {
                _offer = value;
                RaisePropertyChanged(() => Offer);
            }
        }

        /// <summary>
        /// Only the first applied reward is looked at, and the value is null when the basket or its
        /// reward list is null, which sends ApplyOfferCommand down the coupon or plain-apply path.
        /// </summary>
        public LoyaltyReward CurrentlyAppliedReward => CurrentBasket?.AppliedRewards?.FirstOrDefault();

        /// <summary>
        /// Any non-zero discount counts, so a negative CouponDiscount also reports a coupon as
        /// applied.
        /// </summary>
        public bool IsCouponApplied => CurrentBasket != null && CurrentBasket.CouponDiscount != decimal.Zero;

        private ICommand _applyOfferCommand;
        public ICommand ApplyOfferCommand => _applyOfferCommand ?? (_applyOfferCommand = new MvxCommand(async () =>
        {
            CurrentCommand = ApplyOfferCommand;
            // This is run as the onSuccess callback. It navigates to the vendor menu with the
            // stored VendorId and returns a result that carries no message.
            OperationResult GetSuccessResult()
            {
                ShowViewModel<VendorMenuViewModel>(new VendorMenuViewModel.NavigationParameters(VendorId));
                return OperationResult.NoMessage();
            }

            // suppressUserError is true, and the ApplyingOffer expression is handed over alongside
            // the work, which runs on a pool thread.
            await SafeOperation(Task.Run(async () =>
            {
                if (CurrentlyAppliedReward != null)
                {
                    // Matching is by Reference. If the offer is already applied, no service call
                    // is made, but the success callback still opens the vendor menu.
                    if (!CurrentBasket.AppliedRewards.Select(reward => reward.Reference).Contains(Offer.Reference))
                    {
                        // Rewards without a RewardId are dropped here, so only applied rewards
                        // with ids are passed along with the new offer's reference.
                        var appliedRewardIds = CurrentBasket.AppliedRewards.Where(reward => reward.RewardId.HasValue).Select(reward => reward.RewardId.Value).ToList();
                        await BasketService.ModifyRewards(Offer.MembershipId, new List<string> {Offer.Reference}, appliedRewardIds);
                    }
                }
                else
                {
                    // The coupon is removed first and only then is the offer applied, so the two
                    // calls run in sequence.
                    if(IsCouponApplied)
                    {
                        //Need to remove coupon
                        await BasketService.RemoveCoupon();
                        await BasketService.ApplyOffer(Offer, VendorId);
                    }
                    else
                    {
                        // A basket with no products is closed before the offer is applied. A
                        // basket holding products is kept.
                        if (CurrentBasket != null && CurrentBasket.Products.IsNullOrEmpty())
                            BasketService.CloseBasket();
                        await BasketService.ApplyOffer(Offer, VendorId);
                    }
                }
            }),() => ApplyingOffer, suppressUserError: true, onSuccess: GetSuccessResult);
        }));

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // The cast assumes the bindings are evaluated against this view model type.
            bindings.Add(vm => ((OfferDetailsViewModel)vm).ApplyingOffer, Language.GetText("OfferDetails_ApplyOffer_Loading"));
            return bindings;
        }

        /// <summary>
        /// The offer travels as a JSON string that Init deserializes, and VendorId is passed
        /// through unchanged.
        /// </summary>
        public class NavigationParameters
        {
            public string Offer { get; set; }
            public long VendorId { get; set; }
           
            public NavigationParameters()
            {

            }

           public NavigationParameters(string offer, long vendorId)
            {
                Offer = offer;
                VendorId = vendorId;
            }
        }

    }
}
