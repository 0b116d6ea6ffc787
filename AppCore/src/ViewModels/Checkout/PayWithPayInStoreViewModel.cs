/*
 * Offers paying at the store as a checkout payment option and returns the chosen amount to the
 * caller. Init runs the shared base initialization inside SafeOperation, so failures go to
 * InitResultError. The add-payment command then returns Amount once the base validation passes.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithPayInStoreViewModel : PaymentOptionViewModelBase, IReturn<decimal>
    {
        public class NavigationParameters : PaymentOptionNavigationParametersBase
        {
            public NavigationParameters() { }
            public NavigationParameters(string description, decimal amount, decimal remainingBalance) : base(description, amount, remainingBalance) { }
        }

        ICommand _addPaymentCommand;

        public PayWithPayInStoreViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            ISearchService searchService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, searchService, null)
        { }

        public async Task Init(NavigationParameters parameters)
        {
            await SafeOperation(Initialize(parameters), null, false, InitResultError, InitResultSuccess);
        }

        /// <summary>
        /// Paying in store never offers saving the payment on file.
        /// </summary>
        public override bool CanSaveOnFile => false;

        /// <summary>
        /// Built once and cached; there is no service call or busy state, so a successful
        /// validation returns Amount immediately.
        /// </summary>
        public override ICommand AddPaymentCommand
        {
            get
            {
                return _addPaymentCommand ?? (_addPaymentCommand = ValidatedCommand(
                    () => ReturnResult(Amount),
                    ValidateForSubmission));
            }
        }
    }
}
