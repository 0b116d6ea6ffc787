/*
 * A checkout payment option view model with the same shape as the billing-account one. It is
 * initialized from a description, an amount and a remaining balance, and its add-payment command
 * returns the current Amount to the caller as a decimal. Saving on file is turned off, and all
 * other behaviour comes from the shared base class.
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
    public class PayWithExternalViewModel : PaymentOptionViewModelBase, IReturn<decimal>
    {
        public PayWithExternalViewModel(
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
            // The setup work in Initialize goes through SafeOperation, which also receives
            // InitResultError and InitResultSuccess as callbacks.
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
        /// The command is built lazily and then reused from _addPaymentCommand. Its validation is
        /// ValidateForSubmission, and its action returns Amount through ReturnResult.
        /// </summary>
        public override ICommand AddPaymentCommand => _addPaymentCommand ?? (_addPaymentCommand = ValidatedCommand(() => ReturnResult(Amount), ValidateForSubmission));
    }
}
