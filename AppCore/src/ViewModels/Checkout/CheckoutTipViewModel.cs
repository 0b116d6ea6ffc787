/*
 * Tip picker for checkout. Init keeps the tippable payment options, selects the first, and works
 * out one TipChoice per preset percentage from the basket subtotal. A preset choice or the
 * validated custom amount goes to SetTip. SetTip asks the basket service to take the tip and, once
 * it has, moves the whole tip onto the captured option and returns that option to the caller. Both
 * commands are disabled while IsUpdatingBasket is true.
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
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.Checkout
{
    /// <summary>
    /// Tip picker: a percentage of the subtotal or a custom amount. The tip is set on the basket
    /// and carried by one tippable payment option, which is returned to the caller.
    /// </summary>
    [DoesNotRequireLoading]
    [BasketRequired]
    public class CheckoutTipViewModel : ViewModelBase, IReturn<IPaymentOption>
    {
        public class NavigationParameters : SubViewModelParametersBase { }

        /// <summary>
        /// Code passed along with the custom tip validation failure.
        /// </summary>
        public const int CustomTipError = 0;

        /// <summary>
        /// One TipChoice is built per entry, in this order.
        /// </summary>
        private static readonly decimal[] TipPercentages = { 10m, 15m, 20m };

        private IPaymentOption _selectedPaymentOption;
        private decimal _customTip;
        private bool _isUpdatingBasket;
        private ICommand _selectTipCommand;
        private ICommand _setCustomTipCommand;

        public CheckoutTipViewModel(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        public IList<TipChoice> TipChoices { get; private set; }

        public IList<IPaymentOption> PaymentOptions { get; private set; }

        /// <summary>
        /// The payment option that carries the tip; the first tippable option by default.
        /// </summary>
        public IPaymentOption SelectedPaymentOption
        {
            get => _selectedPaymentOption;
            set => SetProperty(ref _selectedPaymentOption, value);
        }

        public decimal CustomTip
        {
            get => _customTip;
            set => SetProperty(ref _customTip, value);
        }

        public bool IsUpdatingBasket
        {
            get => _isUpdatingBasket;
            set => SetProperty(ref _isUpdatingBasket, value);
        }

        public void Init(NavigationParameters parameters)
        {
            InitSubViewModel(parameters);

            PaymentOptions = StateManager.CurrentPaymentOptions.GetTippableOptions().ToList();
            SelectedPaymentOption = PaymentOptions.FirstOrDefault();
            // Amounts are rounded to two places, and a midpoint goes to the even digit. For a
            // subtotal of 12.50 this gives 1.25 at 10%, 1.875 rounded to 1.88 at 15%, and 2.50 at
            // 20%.
            TipChoices = TipPercentages
                .Select(percentage => new TipChoice(percentage, Math.Round(CurrentBasket.SubTotal * percentage / 100m, 2)))
                .ToList();
        }

        public ICommand SelectTipCommand => _selectTipCommand ?? (_selectTipCommand = new MvxCommand<TipChoice>(async choice =>
            {
                // This plain MvxCommand has no validation step to set CurrentCommand, so it is set
                // here.
                CurrentCommand = SelectTipCommand;
                await SetTip(choice.Amount);
            }, _ => !IsUpdatingBasket));

        /// <summary>
        /// The entered amount is checked by ValidateCustomTip before SetTip runs with it.
        /// </summary>
        public ICommand SetCustomTipCommand => _setCustomTipCommand ?? (_setCustomTipCommand = ValidatedCommand(
            async () => await SetTip(CustomTip),
            ValidateCustomTip,
            () => !IsUpdatingBasket));

        /// <summary>
        /// The whole tip goes on the selected option; every other option's tip is cleared, once
        /// the basket has taken the new tip.
        /// </summary>
        private async Task SetTip(decimal amount)
        {
            // Captured before the await, so the tip lands on the option that was selected when the
            // tip was chosen.
            var option = SelectedPaymentOption;

            await SafeOperation(BasketService.SetTip(amount), () => IsUpdatingBasket, onSuccess: () =>
            {
                // Clears the tip on every current payment option, not only on the tippable ones
                // listed on this screen.
                foreach (var paymentOption in StateManager.CurrentPaymentOptions)
                    paymentOption.Tip = 0;
                option.Tip = amount;

                // Hands the option back to the view model that showed this screen.
                ReturnResult(option);
                return OperationResult.NoMessage();
            });
        }

        private CommandValidationResult ValidateCustomTip()
        {
            CurrentCommand = SetCustomTipCommand;

            // Zero and negative amounts fail; preset choices are not checked this way.
            if (CustomTip <= 0)
                return CommandValidationLocalizedFailure("CheckoutTip_Validation_ErrorMessage_CustomTip", CustomTipError);

            return CommandValidationResult.Success();
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // The loading text is shown while IsUpdatingBasket is true.
            bindings.Add(vm => ((CheckoutTipViewModel)vm).IsUpdatingBasket, Language.GetText("CheckoutTip_LoadingIndicator_UpdatingBasket"));
            return bindings;
        }

        public class TipChoice
        {
            public TipChoice(decimal percentage, decimal amount)
            {
                Percentage = percentage;
                Amount = amount;
            }

            public decimal Percentage { get; }

            public decimal Amount { get; }
        }
    }
}
