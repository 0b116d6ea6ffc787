/*
 * Shows details of a placed order using OrderDisplayViewModelBase. It only overrides three display
 * flags: re-order follows CanSaveAsFavorite, the placed time appears only when the order has a
 * TimePlaced, and the thank-you appears while IsPendingCheckIn is true. The constructor passes
 * accessibilityManager to the base ahead of keyValueStore, the reverse of its own parameter order.
 */
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.User
{
    public class OrderDetailsViewModel : OrderDisplayViewModelBase
    {

        public OrderDetailsViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration,
            IUserService userService, ISearchService searchService, ILogger logger, IAnalyticsDispatcher analyticsEngine,
             IDialogInputService inputService,  IKeyValueStore keyValueStore, IAccessibilityManager accessibilityManager) 
            : base(messenger, basketService, configuration, userService, searchService, logger, analyticsEngine, inputService, accessibilityManager, keyValueStore)
        {
        }

        public override bool CanReOrder => CanSaveAsFavorite;

        /// <summary>
        /// A null Order also hides the placed time, because of the null-conditional access.
        /// </summary>
        public override bool ShowTimePlaced => Order?.TimePlaced != null;

        public override bool ShowThankYou => IsPendingCheckIn;
       
        public class NavigationParameters : NavigationParametersBase
        {
            public NavigationParameters()
            {

            }

            /// <summary>
            /// The order id is handed to NavigationParametersBase, which holds it.
            /// </summary>
            public NavigationParameters(string orderId) : base(orderId)
            {
            }
        }
    }
}
