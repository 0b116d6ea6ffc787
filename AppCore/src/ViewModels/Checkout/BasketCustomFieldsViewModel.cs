/*
 * Lets the user edit the current basket's custom fields before checkout. Init loads the vendor's
 * restaurant and wraps the basket's applicable custom fields for binding. Continue writes only the
 * edited fields back to the basket service, then starts checkout with that restaurant. Init must
 * finish before Continue, since both fields it sets are read there.
 */
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using System.Linq;
using System.Threading.Tasks;

namespace AppCore.ViewModels.Checkout
{
    [BasketRequired]
    public class BasketCustomFieldsViewModel : CustomFieldsViewModelBase
    {
        public BasketCustomFieldsViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            ISearchService searchService
        )
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, searchService)
        { }

        public async Task Init()
        {
            // The loading runs inside Task.Run and is wrapped by SafeOperation, which is given
            // InitResultSuccess and InitResultError as its outcome handlers.
            await SafeOperation(
                Task.Run(async () =>
                {
                    _restaurant = await SearchService.GetRestaurant(CurrentBasket.VendorId);

                    CustomFields = CurrentBasket.ApplicableCustomFields()
                                                .Select(field => new BindableCustomField(field))
                                                .ToList();
                }),
                onSuccess: InitResultSuccess,
                errorHandler: InitResultError
            );
        }

        protected override string ValidatingOrderMessage
            => Language.GetText("BasketCustomFields_Loading");

        /// <summary>
        /// Stays null until Init has loaded it.
        /// </summary>
        private Restaurant _restaurant;

        protected override async Task Continue()
        {
            // Fields left unchanged cause no service call.
            foreach (var field in CustomFields.Where(field => field.Value != field.OriginalValue))
            {
                // A value such as "  " removes the field instead of storing blanks.
                if (string.IsNullOrWhiteSpace(field.Value))
                    await BasketService.RemoveCustomField(field.Id);
                else
                    await BasketService.SetCustomField(field.Id, field.Value);
            }

            BeginCheckout(_restaurant, null);
        }
    }
}
