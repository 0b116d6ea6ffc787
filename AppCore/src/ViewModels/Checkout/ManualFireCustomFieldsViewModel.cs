/*
 * Loads an existing order and its vendor's restaurant, shows the order's custom fields that apply
 * to the requested delivery mode, and on continue passes them on to finish the manual fire. Init
 * must complete before Continue, because Continue reads the order and Mode that Init stores. Both
 * steps run their work through Task.Run inside SafeOperation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    public class ManualFireCustomFieldsViewModel : CustomFieldsViewModelBase
    {
        private OrderStatus _order;
        private HandoffMode _mode;

        public ManualFireCustomFieldsViewModel(IMvxMessenger messenger,
                                               IBasketService basketService,
                                               IAppConfiguration configuration,
                                               IUserService userService,
                                               ILogger logger,
                                               IAnalyticsDispatcher analyticsEngine,
                                               ISearchService searchService)
            : base(
                messenger,
                basketService,
                configuration,
                userService,
                logger,
                analyticsEngine,
                searchService)
        {
        }

        /// <summary>
        /// This localized text is the message shown while the order is validated.
        /// </summary>
        protected override string ValidatingOrderMessage => Language.GetText("ManualFire_SendingMessage");

        public HandoffMode Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }

        #region Init

        public class NavigationParameters
        {
            public string OrderId { get; set; }

            /// <summary>
            /// Init combines this delivery mode with the restaurant to build the HandoffMode.
            /// </summary>
            public DeliveryMode Mode { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string orderId, DeliveryMode mode)
            {
                OrderId = orderId;
                Mode = mode;
            }
        }

        public async Task Init(NavigationParameters parameters)
        {
            await SafeOperation(Task.Run(async () =>
            {
                // The order is fetched first because the restaurant lookup needs its VendorId.
                _order = await UserService.GetOrder(parameters.OrderId);
                var restaurant = await SearchService.GetRestaurant(_order.VendorId);

                Mode = new HandoffMode(parameters.Mode, restaurant);
                // The fields are filtered by the delivery mode from the parameters, not by the
                // HandoffMode built on the line above.
                CustomFields = _order.CustomFields
                                     .ApplicableForDeliveryMode(parameters.Mode)
                                     .Select(field => new BindableCustomField(field))
                                     .ToList();
            }),
            errorHandler: InitResultError,
            onSuccess: InitResultSuccess);
        }

        #endregion

        #region Continue

        protected async override Task Continue()
        {
            // The default result carries no message. If the finishing call throws, the success
            // callback is not run, so this default is never returned.
            var result = OperationResult.NoMessage();
            // The lambda captures the variable result rather than its current value, so it returns
            // whatever the background task stored in it.
            Func<OperationResult> successCallback = () => result;

            await SafeOperation(Task.Run(async () => {
                // The call is given the order stored by Init, the Mode value inside the
                // HandoffMode, and the current CustomFields list.
                result = await FinishManualFireOrder(_order, Mode.Mode, CustomFields);
            }), () => IsValidatingOrder, onSuccess: successCallback);
        }

        #endregion

    }
}
