using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    /// <summary>
    /// Loads a restaurant by id or slug, then its menu categories, and offers category, info and
    /// notify-when-ordering-opens navigation.
    /// </summary>
    public class VendorMenuViewModel : ViewModelBase
    {
        private readonly ISearchService _searchService;
        private Restaurant _restaurant;
        private IList<BindableCategory> _categories;
        private DisplayStyle _categoryDisplayStyle;

        public VendorMenuViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
        }

        /// <summary>
        /// The Restaurant for which we're showing a menu.
        /// </summary>
        public Restaurant Restaurant
        {
            get => _restaurant;
            set
            {
                _restaurant = value;

                RaisePropertyChanged(() => Restaurant);
                // CustomerMessage is derived from Restaurant, so bindings need a separate change
                // notification for it.
                RaisePropertyChanged(() => CustomerMessage);
            }
        }

        /// <summary>
        /// The message to display to the customer
        /// </summary>
        public string CustomerMessage => Restaurant.GetCustomerMessage();

        /// <summary>
        /// The current restaurant's menu categories.
        /// </summary>
        public IList<BindableCategory> Categories
        {
            get => _categories;

            set
            {
                _categories = value;
                RaisePropertyChanged(() => Categories);
            }
        }

        /// <summary>
        /// Gets the total without the tip for the current basket if there is one
        /// </summary>
        public decimal TiplessTotal => CurrentBasket == null ? 0 : CurrentBasket.Total - CurrentBasket.Tip;

        public DisplayStyle CategoryDisplayStyle
        {
            get => _categoryDisplayStyle;
            set
            {
                _categoryDisplayStyle = value;
                RaisePropertyChanged(() => CategoryDisplayStyle);
            }
        }

        /// <summary>
        /// Set once in Init before Categories is built; every BindableCategory receives the same
        /// value.
        /// </summary>
        public bool IncludeCategoryImages { get; private set; }

        public string OrderingUnavailableBanner => Language.GetText("Vendor_OnlineOrderingUnavailableBanner");

        #region Initialization
        /// <summary>
        /// Since we follow a similar initialization pattern everywhere we can reduce the code here to set things up decisively.
        /// </summary>
        /// <param name="parameters">Parameters for loading.</param>
        /// <returns>The initialization method.</returns>
        public async Task Init(NavigationParameters parameters)
        {
            // The basket check runs before the restaurant is fetched and compares against the
            // requested VendorId, so a slug-only navigation (VendorId 0) closes any open basket.
            await SafeOperation(Task.Run(async () =>
            {
                // clear out basket if viewing a new vendor, this prevents a customer from starting a basket, browsing other vendors, then coming back and adding another item to the basket
                if (CurrentBasket != null && CurrentBasket.VendorId != parameters.VendorId)
                    BasketService.CloseBasket();

                // A VendorId of 0 means the screen was opened by slug; the slug is used only in
                // that case.
                if (parameters.VendorId != 0)
                    this.Restaurant = await _searchService.GetRestaurant(parameters.VendorId);
                else
                    this.Restaurant = await _searchService.GetRestaurantBySlug(parameters.Slug);

                // fetch the display style and include category images here since we're requesting the categories anyway.
                var categories = (await _searchService.GetMenu(Restaurant.Id, CurrentBasket?.Id)).ToList();
                // Images are shown for every category if at least one category has a "mobile-app"
                // image, so the list stays uniform; with no categories this is false.
                IncludeCategoryImages = categories.Any(category => category.Images?.GetImageUrl("mobile-app") != null);
                Categories = categories.Select(category => new BindableCategory(category, IncludeCategoryImages)).ToList();
                // Set after Categories so the style applies to a list that is already populated.
                CategoryDisplayStyle = Restaurant.GetDisplayStyle();

                // The option group cache is reset on each menu load so state from a previously
                // viewed restaurant is not reused.
                StateManager.OptionGroupManagerCache = null;
            }), errorHandler: InitResultError, onSuccess: InitResultSuccess);
        }
        #endregion

        #region Commands

        /// <summary>
        /// These commands read Restaurant.Id, so they assume Init has loaded a restaurant.
        /// </summary>
        public ICommand SelectCategoryCommand => new MvxCommand<BindableCategory>(
            category =>
            {
                ShowViewModel<CategoryViewModel>(new CategoryViewModel.NavigationParameters(category.Id, Restaurant.Id));
            });

        public ICommand ShowInfoCommand => new MvxCommand(() => this.ShowPopupViewModel<VendorInfoViewModel>(new VendorInfoViewModel.NavigationParameters(Restaurant.Id, false)));

        public ICommand ShowNotifyOrderingAvailableCommand => new MvxCommand(() =>
        {
            // we don't require a user to be logged in, so CurrentUser could be null.
            var user = CurrentUser;
            // The email is passed only as a prefill; a logged-out customer yields null.
            ShowViewModel<NotifyOrderingAvailableViewModel>(new NotifyOrderingAvailableViewModel.NavigationParameters(Restaurant.Id, user?.EmailAddress));
        });

        #endregion

        public class NavigationParameters
        {
            public NavigationParameters()
            {
            }

            /// <summary>
            /// With only a vendor id, Slug stays null and Init looks the restaurant up by id.
            /// </summary>
            public NavigationParameters(long vendorId)
            {
                VendorId = vendorId;
            }

            /// <summary>
            /// With only a slug, VendorId stays 0, which makes Init look the restaurant up by slug.
            /// </summary>
            public NavigationParameters(string slug)
            {
                Slug = slug;
            }

            public long VendorId { get; set; }

            public string Slug { get; set; }
        }
    }
}
