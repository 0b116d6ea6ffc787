/*
 * Lets the user choose curbside or pickup for manually firing an existing order. Init loads the
 * order by id, then its vendor, and keeps only the vendor's supported curbside and pickup modes,
 * wrapping each in a HandoffMode for binding. Selecting a mode either opens the custom-fields
 * screen, when the order has custom fields for that mode, or finishes the manual fire at once.
 * IsManuallyFiringOrder drives the loading indicator and disables the selection command. The
 * command reads the order loaded by Init, so Init must finish first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Extensions;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using AppCore.Configuration;
using AppCore.Logging;

namespace AppCore.ViewModels.Checkout
{
    public class ManualFireHandoffChoicesViewModel : ViewModelBase
    {
        private readonly ISearchService _searchService;

        /// <summary>
        /// Null until Init loads it; the selection command reads its Id and CustomFields.
        /// </summary>
        private OrderStatus _order;
        private IList<HandoffMode> _handoffModes;
        private ICommand _selectHandoffModeCommand;
        private bool _isManuallyFiringOrder;

        public ManualFireHandoffChoicesViewModel(IMvxMessenger messenger,
                                                 IBasketService basketService,
                                                 IAppConfiguration configuration,
                                                 IUserService userService,
                                                 ILogger logger,
                                                 IAnalyticsDispatcher analyticsEngine,
                                                 ISearchService searchService) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
        }

        public IList<HandoffMode> HandoffModes
        {
            get => _handoffModes;
            set
            {
                _handoffModes = value;

                RaisePropertyChanged(() => HandoffModes);
            }
        }

        /// <summary>
        /// Uses the prompt text whenever the header text is null, empty or whitespace.
        /// </summary>
        public string HeaderText { get
            {
                var HandoffHeader = Language.GetText("ManualFire_HandoffHeader");
                var HandoffPrompt = Language.GetText("ManualFire_HandoffPrompt");
                return string.IsNullOrWhiteSpace(HandoffHeader) ? HandoffPrompt : HandoffHeader;
            } }

        public async Task Init(NavigationParameters parameters)
        {
            // Runs the loading work on the thread pool inside SafeOperation, with InitResultError
            // and InitResultSuccess passed as the result callbacks.
            await SafeOperation(Task.Run(async () =>
            {
                _order = await UserService.GetOrder(parameters.OrderId);

                var vendor = await _searchService.GetRestaurant(_order.VendorId);

                // Filters to curbside and pickup only, so a vendor supporting neither gives an
                // empty list rather than null.
                HandoffModes = vendor.GetSupportedDeliveryModes()
                                    .Where(mode => mode.In(DeliveryMode.Curbside, DeliveryMode.Pickup))
                                    .Select(mode => new HandoffMode(mode, vendor))
                                    .ToList();
            }), null, false, InitResultError, InitResultSuccess);
        }

        /// <summary>
        /// Builds the command on first access and caches it; it can execute only while
        /// IsManuallyFiringOrder is false.
        /// </summary>
        public ICommand SelectHandoffModeCommand => _selectHandoffModeCommand ??= new MvxCommand<HandoffMode>(async handoffMode =>
        {
            CurrentCommand = SelectHandoffModeCommand;
            // Stays as no-message when the custom-fields screen is shown; the last callback
            // reports the final value.
            OperationResult result = OperationResult.NoMessage();
            await SafeOperation(Task.Run(async () =>
            {
                // Shows the extra screen only if at least one custom field applies to the chosen
                // mode; otherwise finishes the manual fire directly, passing null as the third
                // argument.
                var applicableCustomFields = _order.CustomFields.ApplicableForDeliveryMode(handoffMode.Mode);
                if (applicableCustomFields.Any())
                {
                    ShowViewModel<ManualFireCustomFieldsViewModel>(new ManualFireCustomFieldsViewModel.NavigationParameters(_order.Id, handoffMode.Mode));
                }
                else
                {
                    result = await FinishManualFireOrder(_order, handoffMode.Mode, null);
                }
            }), () => IsManuallyFiringOrder, false, null, () => result);
        }, _ => !IsManuallyFiringOrder);

        public bool IsManuallyFiringOrder
        {
            get => _isManuallyFiringOrder;
            set
            {
                _isManuallyFiringOrder = value;

                RaisePropertyChanged(() => IsManuallyFiringOrder);
            }
        }

        public class NavigationParameters
        {
            public string OrderId { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string orderId)
            {
                OrderId = orderId;
            }
        }

        /// <summary>
        /// Shows the localized sending message while IsManuallyFiringOrder is true; the cast
        /// expects the bound view model to be this type.
        /// </summary>
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            return new LoadingIndicatorBindings
            {
                { vm => ((ManualFireHandoffChoicesViewModel) vm).IsManuallyFiringOrder, Language.GetText("ManualFire_SendingMessage") },
            };
        }

    }
}
