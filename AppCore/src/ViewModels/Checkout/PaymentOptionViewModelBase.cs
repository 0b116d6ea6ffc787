/*
 * Edits one payment option's share of the basket's total before tip, for subclasses that each
 * supply their own add command. Initialize must run first: it loads the vendor's Restaurant, works
 * out how much other payment methods already cover, and seeds Amount and RemainingBalance from the
 * navigation parameters. After that, every Amount change recomputes RemainingBalance from that
 * fixed covered sum. ValidateForSubmission then refuses a negative amount or one that leaves the
 * balance below zero.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
	/// <summary>
	/// base class for all payment options
	/// </summary>
	[BasketRequired]
	public abstract class PaymentOptionViewModelBase : ViewModelBase, IPaymentSummary
    {
		/// <summary>
		/// Error codes passed with the localized validation failures in ValidateForSubmission.
		/// </summary>
		public const int NegativeAmountError = 1;
		public const int ExtraChargeError = 2;

        private readonly ISearchService _searchService;
		/// <summary>
		/// Portion of the total before tip covered by other options, fixed by Initialize.
		/// </summary>
		private decimal _paidWithOtherMethodsBalance;
		private decimal _amount;
		private decimal _remainingBalance;

		protected PaymentOptionViewModelBase(
            MvvmCross.Plugins.Messenger.IMvxMessenger messenger,
            IBasketService basketService, 
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
			IAnalyticsDispatcher analyticsEngine,
			ISearchService searchService,
			IDialogInputService inputService = null) 
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine, null, inputService: inputService)
        {
            _searchService = searchService;
        }

        public string PaymentDescription { get; private set; }


		public Restaurant Restaurant
		{
			get; private set;
		}

		public decimal Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                RaisePropertyChanged(() => Amount);
                // Example: total 50, other methods 20, amount 10 gives a remaining balance of 20.
                RemainingBalance = TiplessTotal - _paidWithOtherMethodsBalance - _amount;
            }
        }

		public decimal RemainingBalance
		{
			get => _remainingBalance;
			set
			{
				_remainingBalance = value;
				RaisePropertyChanged(() => RemainingBalance);
			}
		}

		public decimal TiplessTotal => CurrentBasket.TiplessTotal();

		/// <summary>
		/// defaults to whether the user is logged in
		/// </summary>
		public virtual bool CanSaveOnFile => StateManager.IsUserLoggedIn;

		/// <summary>
		/// as the subclass is ready to add the amount the customer has selected, determine whether that amount is valid for this option
		///		with admonitions if need be
		/// </summary>
		/// <returns></returns>
		protected virtual CommandValidationResult ValidateForSubmission()
        {
            CurrentCommand = AddPaymentCommand;
            if (Amount < decimal.Zero)
            {
                return CommandValidationLocalizedFailure("PaymentOptions_Validation_ErrorMessage_NegativeAmount", NegativeAmountError);
            }
			else if (RemainingBalance < decimal.Zero)
            {
				// The message argument is the most this option may take, the total minus what
				// other methods cover, formatted as currency.
				return CommandValidationLocalizedFailure("PaymentOptions_Validation_ErrorMessage_ExtraChargeError", ExtraChargeError, (TiplessTotal- _paidWithOtherMethodsBalance).ToString("c"));
            }
            return CommandValidationResult.Success();
        }

		public abstract ICommand AddPaymentCommand { get; }

		protected async Task Initialize(PaymentOptionNavigationParametersBase parameters)
		{
			InitSubViewModel(parameters);
			Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);

			// Example: total 50, incoming remaining balance 20, incoming amount 10 means other
			// methods cover 20.
			_paidWithOtherMethodsBalance = TiplessTotal - parameters.RemainingBalance - parameters.Amount;
			PaymentDescription = parameters.Description;
			// An amount of zero means the option is new, so it proposes the whole remaining
			// balance.
			Amount = parameters.Amount == 0 ? parameters.RemainingBalance : parameters.Amount;
			// This overwrites what the Amount setter just computed, so the shown balance is what
			// remained before this option's own amount. With the example above it becomes 30, not
			// 20.
			RemainingBalance = parameters.RemainingBalance + parameters.Amount;
		}

		/// <summary>
		/// shared base class for all view model parameters
		/// </summary>
		public abstract class PaymentOptionNavigationParametersBase : SubViewModelParametersBase
		{
			public string Description { get; set; }

			public decimal Amount { get; set; }

			public decimal RemainingBalance { get; set; }

			protected PaymentOptionNavigationParametersBase() { }

			protected PaymentOptionNavigationParametersBase(
				string description,
				decimal amount,
				decimal remainingBalance)
			{
				Description = description;
				Amount = amount;
				RemainingBalance = remainingBalance;
			}
		}
	}
}
