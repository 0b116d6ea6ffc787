/*
 * A checkout payment option view model that is set up from navigation parameters carrying a
 * description, an amount and a remaining balance. Once set up, its add-payment command hands the
 * current Amount back to the caller as its decimal result. Initialization, validation and Amount
 * all come from the shared payment-option base; this class only turns off saving on file and wires
 * the command.
 */
using System;
using System.Windows.Input;
using MvvmCross.Plugins.Messenger;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.Logging;
using AppCore.Configuration;
using System.Threading.Tasks;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithBillingAccountViewModel : PaymentOptionViewModelBase, IReturn<decimal>
    {
        public PayWithBillingAccountViewModel(
            IMvxMessenger messenger
            , IBasketService basketService
            , IAppConfiguration configuration
            , IUserService userService
            , ILogger logger
            , IAnalyticsDispatcher analyticsEngine
            , ISearchService searchService
            ) : base(messenger, basketService, configuration, userService, logger, analyticsEngine, searchService)
        {
        }

        public async Task Init(NavigationParameters parameters)
        {
            // Initialize runs inside SafeOperation, with InitResultError and InitResultSuccess
            // passed as its callbacks.
            await SafeOperation(Initialize(parameters), null, false, InitResultError, InitResultSuccess);
        }

        public class NavigationParameters : PaymentOptionNavigationParametersBase
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(string description, decimal amount, decimal remainingBalance) : base(description, amount, remainingBalance)
            {
            }
        }

        public override bool CanSaveOnFile => false;

        private ICommand _addPaymentCommand;
        /// <summary>
        /// Created on first access and cached in the field, so later reads return the same
        /// instance. ValidateForSubmission is supplied as the command's validation, and
        /// ReturnResult(Amount) is its action.
        /// </summary>
        public override ICommand AddPaymentCommand => _addPaymentCommand ?? (_addPaymentCommand = ValidatedCommand(() => ReturnResult(Amount), ValidateForSubmission));
    }
}
