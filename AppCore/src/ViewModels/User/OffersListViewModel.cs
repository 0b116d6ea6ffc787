/*
 * Lists the loyalty offers for one restaurant. Init fetches the restaurant and its offers at the
 * same time through SafeOperation, and then either marks loading as done or reports an error when
 * no restaurant came back. Choosing an offer serializes it to JSON and opens OfferDetailsViewModel
 * with this restaurant's id as the vendor id. ShowInfoCommand opens the vendor info popup for the
 * same restaurant.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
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
    public class OffersListViewModel : ViewModelBase
    {
        readonly ISearchService _searchService;
        readonly IMvxJsonConverter _jsonConverter;

        public OffersListViewModel(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService, 
            IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine,
            IMvxJsonConverter jsonConverter)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
            _jsonConverter = jsonConverter;
        }

        public async Task Init(NavigationParameters parameters)
        {
            // InitResultError and InitResultSuccess are passed in as the error and success
            // callbacks, so the override below decides what counts as success.
            await SafeOperation(Task.Run(async () =>
            {
                // Both requests are started before any await so they run concurrently. If either
                // one throws, the exception surfaces from WhenAll before Restaurant or Offers is
                // set.
                var restaurantTask = _searchService.GetRestaurant(parameters.RestaurantId);
                var offersTask = UserService.GetOffers(parameters.RestaurantId);

                await Task.WhenAll(restaurantTask, offersTask);

                // Both tasks have already completed at this point, so reading Result does not
                // block.
                Restaurant = restaurantTask.Result;
                Offers = offersTask.Result;
            }), null, false, InitResultError, InitResultSuccess);
        }

        protected override OperationResult InitResultSuccess()
        {
            // Success depends only on Restaurant. Null Offers is accepted and simply makes
            // HasOffers false, whereas a null Restaurant shows the default error and calls
            // FinishedLoading(false).
            return Restaurant != null ? base.InitResultSuccess() : OperationResult.ShowError(Language.GetText("DefaultErrorMessage"), () => FinishedLoading(false));
        }

        private Restaurant _restaurant;
        public Restaurant Restaurant
        {
            get => _restaurant;
            private set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        private IList<LoyaltyReward> _offers;
        public IList<LoyaltyReward> Offers
        {
            get => _offers;
            private set
            {
                _offers = value;
                RaisePropertyChanged(() => Offers);
                // HasOffers is derived from _offers, so it is raised here for bindings to refresh.
                RaisePropertyChanged(() => HasOffers);
            }
        }

        public bool HasOffers => _offers != null && _offers.Count > 0;

        /// <summary>
        /// A new command is built on every get, and Restaurant.Id is read only when the command
        /// runs.
        /// </summary>
        public ICommand ShowInfoCommand => new MvxCommand(() => ShowPopupViewModel<VendorInfoViewModel>(
            new VendorInfoViewModel.NavigationParameters(Restaurant.Id, false)));

        public ICommand ViewOfferCommand => new MvxCommand<LoyaltyReward>(ViewOffer);

        void ViewOffer(LoyaltyReward offer)
        {
            //Gotta pass it as a JSON string because of MvvmCross limitations...
            var jsonOffer = _jsonConverter.SerializeObject(offer);
            // Restaurant.Id becomes the VendorId that OfferDetailsViewModel uses when it navigates
            // to the vendor menu.
            ShowViewModel<OfferDetailsViewModel>(new OfferDetailsViewModel.NavigationParameters(jsonOffer, Restaurant.Id));
        }

        public class NavigationParameters
        {
            public long RestaurantId { get; set; }
           
            public NavigationParameters()
            {

            }

           public NavigationParameters(long restaurantId)
            {
                RestaurantId = restaurantId;
            }
        }

    }
}
