/*
 * Builds the checkout's list of payment options and lets the customer assign amounts to them until
 * nothing of the total before tip is left. Init loads billing schemes and the restaurant off the
 * UI thread. It then either reuses options kept in the state manager or creates them from the
 * schemes, and appends the fixed "new card", "new gift card" and "external" entries at the end.
 * Selecting an option opens a sub view model whose result sets an amount or adds or replaces an
 * account option. Continue validates the balance, settles which option carries the tip, stores the
 * options back in the state manager and navigates on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Platform.Platform;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
	[BasketRequired]
	public class PaymentOptionsViewModel : ViewModelBase, IPaymentSummary
    {
		private readonly IMvxJsonConverter _jsonConverter;
		private readonly IStateManager _stateManager;
		private readonly ISearchService _searchService;
        
        /// <summary>
        /// How many fixed entries sit at the end of PaymentOptions, so new accounts can be inserted
        /// just before them.
        /// </summary>
        private int _numberOfFixedOptions;
        private ObservableCollection<IPaymentOption> _paymentOptions;
        private Restaurant _restaurant;
		private bool _isDeletingBillingAccount;
		private ICommand _deleteAccountCommand;
		private ICommand _continueCommand;

		public PaymentOptionsViewModel(
            MvvmCross.Plugins.Messenger.IMvxMessenger messenger,
            IBasketService basketService, 
            IAppConfiguration configuration, 
            IUserService userService, 
            ILogger logger, 
            IAnalyticsDispatcher analyticsEngine, 
			IMvxJsonConverter jsonConverter,
			IStateManager stateManager,
			ISearchService searchService) 
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
			_jsonConverter = jsonConverter;
			_stateManager = stateManager;
			_searchService = searchService;
		}

		public ObservableCollection<IPaymentOption> PaymentOptions
        {
            get => _paymentOptions;
            set
            {
                _paymentOptions = value;
                RaisePropertyChanged(() => PaymentOptions);
            }
        }

		public Restaurant Restaurant
        {
            get => _restaurant;
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

		public decimal TiplessTotal => CurrentBasket.TiplessTotal();

		/// <summary>
		/// Example: total 40 with options holding 25 and 15 gives 0; before Init fills the list,
		/// the sum counts as zero.
		/// </summary>
		public decimal RemainingBalance => TiplessTotal - (PaymentOptions?.Sum(o => o.Amount) ?? decimal.Zero);

		public bool IsDeletingBillingAccount
		{
			get => _isDeletingBillingAccount;
			set
			{
				_isDeletingBillingAccount = value;
				RaisePropertyChanged(() => IsDeletingBillingAccount);
			}
		}

		public async Task Init()
		{
			await SafeOperation(
				Task.Run(async () =>
				{
					// With no basket, PaymentOptions stays null.
					if (CurrentBasket == null)
					{
						return;
					}
					var schemes = await BasketService.GetBillingSchemes();
					
					Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);

					UpdatePaymentOptions(schemes);
					// Subscribed only after UpdatePaymentOptions, because it replaces the whole
					// collection.
					PaymentOptions.CollectionChanged += OnPaymentOptionsChanged;
				}),
				errorHandler: InitResultError,
				onSuccess: InitResultSuccess);
		}

		private void UpdatePaymentOptions(IList<BillingScheme> schemes)
        {
			// Copies the stored options into a new collection, so removals here don't touch the
			// stored sequence.
			var allOptions = new ObservableCollection<IPaymentOption>(_stateManager.CurrentPaymentOptions ?? Enumerable.Empty<IPaymentOption>());
			if (_stateManager.CurrentPaymentOptions != null)
			{
				//update an existing set of payment options
				foreach (var paymentOption in allOptions.ToList())
				{
					// Stored options are dropped only after a basket transfer, and only when no
					// current scheme still supports them. Kept options lose any amount from an
					// earlier visit.
					if (_stateManager.BasketTransfered && SchemeChanged(paymentOption, schemes))
					{
						allOptions.Remove(paymentOption);
					}
					else
					{
						//reset any values 
						paymentOption.Amount = decimal.Zero;
					}
				}
				// Cleared so a later rebuild doesn't re-check the schemes without a new transfer.
				_stateManager.BasketTransfered = false;
			}
			else
			{
				//creating a new set of payment options, from scratch
				foreach (var billingScheme in schemes)
				{
					if (billingScheme.Type == BillingSchemeType.PayInStore)
					{
						allOptions.Add(new PayInStoreOption(billingScheme.Name, Language));
					}
					else
					{
						// A scheme with null Accounts adds nothing.
						foreach (var account in billingScheme.Accounts ?? new List<BillingAccount>())
							allOptions.Add(new PayWithBillingAccountOption(account, Language));
					}
				}
			}

            //add the fixed options
            var fixedOptions = new List<PaymentOptionBase>();
            foreach (var billingScheme in schemes)
            {
                switch (billingScheme.Type)
                {
                    case BillingSchemeType.CreditCard:
                        fixedOptions.Add(new PayWithNewCreditCardOption(Language));
                        break;
                    case BillingSchemeType.GiftCard:
                        fixedOptions.Add(new PayWithNewGiftCardOption(billingScheme, Language));
                        break;
                    case BillingSchemeType.External:
						// The external entry needs a signed-in user and is skipped when one is
						// already in the list. Continue keeps external entries when it stores
						// options, so a rebuild can already hold one.
						if (CurrentUser != null && allOptions.All(o => o.GetType() != typeof(PayWithExternalOption)))
						{
							fixedOptions.Add(new PayWithExternalOption(billingScheme.Name, Language));
						}
                        break;
                }
            }

            // Counted before appending, so inserts land ahead of every fixed entry.
            _numberOfFixedOptions = fixedOptions.Count;
            foreach (var po in fixedOptions)
                allOptions.Add(po);
            
            PaymentOptions = allOptions;
        }

		/// <summary>
		/// determines, based on the incoming schemes, whether the given payment option is still valid for use
		///		if not, it can be discarded
		/// </summary>
		/// <param name="option"></param>
		/// <param name="schemes"></param>
		/// <returns></returns>
		private bool SchemeChanged(IPaymentOption option, IEnumerable<BillingScheme> schemes)
		{
			// Returns false at the first match. In-store and external options match any scheme of
			// their type, and account options match by AccountId across the accounts of every
			// scheme. An option that matches none of these checks yields true.
			foreach (var scheme in schemes)
			{
				if (option is PayInStoreOption && scheme.Type == BillingSchemeType.PayInStore) return false;
				if (option is PayWithExternalOption && scheme.Type == BillingSchemeType.External) return false;
				foreach (var account in scheme.Accounts ?? new List<BillingAccount>())
				{
					if (option is PayWithBillingAccountOption o && o.Account?.AccountId == account.AccountId) return false;
				}
			}
			return true;
		}

		public bool CanEdit
		{
			// True when at least one saved or newly added account exists, the kinds
			// DeleteBillingAccountCommand can remove.
			get { return PaymentOptions != null && PaymentOptions.Any(po => po is PayWithBillingAccountOption || po is PayWithNewCreditCardAccountOption || po is PayWithNewGiftCardAccountOption); }
		}

		/// <summary>
		/// Fires only on add, insert, replace or remove. Amount edits on an existing option go
		/// through ProcessPaymentOption, which raises the change itself.
		/// </summary>
		private void OnPaymentOptionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
			RaisePropertyChanged(() => RemainingBalance);
        }

        /// <summary>
        /// A new command instance is built on each read.
        /// </summary>
        public ICommand SelectPaymentOptionCommand => new MvvmCross.Core.ViewModels.MvxCommand<IPaymentOption>(SelectPaymentOption);

        private void SelectPaymentOption(IPaymentOption paymentOption)
        {
			// Without split payments, every amount is cleared first. In-store, saved-account and
			// external options then take the full balance and continue at once, with no sub view
			// model. New-card entries still open their screens.
			if (!_restaurant.SupportsSplitPayments)
			{
				foreach (var option in PaymentOptions)
				{
					option.Amount = decimal.Zero;
				}

                if (paymentOption is PayInStoreOption || paymentOption is PayWithBillingAccountOption || paymentOption is PayWithExternalOption)
				{
					paymentOption.Amount = RemainingBalance;
					ContinueCommand.Execute(null);
					return;
				}
			}

			Action<decimal> processAmountChange = (amount) => {
				paymentOption.Amount = amount;
			};
            // Example: 5 entries with 2 fixed puts the new account at index 3, just before the
            // fixed entries.
            Action<IPaymentOption> processNewOption = option => PaymentOptions.Insert(PaymentOptions.Count - _numberOfFixedOptions, option);
			// Replaces the edited account option in place. Its old tip carries over only when the
			// new amount is positive.
			Action<IPaymentOption> processEditedNewOption = editedOption => {
				var index = PaymentOptions.IndexOf(paymentOption);
				if (editedOption.Amount > decimal.Zero)
				{
					//preserve any original value entered as tip
					editedOption.Tip = PaymentOptions[index].Tip;
				}
				PaymentOptions[index] = editedOption;
			};

            switch (paymentOption)
            {
                case PayInStoreOption _:
                    // Amount-only options get their description, current amount and remaining
                    // balance, and return a decimal amount.
                    ShowSubViewModel<PayWithPayInStoreViewModel, decimal>(
                        new PayWithPayInStoreViewModel.NavigationParameters(paymentOption.Description, paymentOption.Amount, RemainingBalance),
						amount => ProcessPaymentOption(amount, processAmountChange));
                    break;
				case PayWithExternalOption _:
					ShowSubViewModel<PayWithExternalViewModel, decimal>(
						new PayWithExternalViewModel.NavigationParameters(paymentOption.Description, paymentOption.Amount, RemainingBalance),
						amount => ProcessPaymentOption(amount, processAmountChange));
					break;
                case PayWithBillingAccountOption billingAccountOption:
                    ShowSubViewModel<PayWithBillingAccountViewModel, decimal>(
                        new PayWithBillingAccountViewModel.NavigationParameters(billingAccountOption.Account.Description, paymentOption.Amount, RemainingBalance),
						amount => ProcessPaymentOption(amount, processAmountChange));
                    break;
				// A new card starts at amount zero with no account data. The returned account is
				// wrapped in a new option and inserted.
				case PayWithNewCreditCardOption _:
                    ShowSubViewModel<PayWithNewCreditCardViewModel, CreditCardAccount>(
                        new PayWithNewCreditCardViewModel.NavigationParameters(paymentOption.Description, decimal.Zero, RemainingBalance, null, _restaurant.Country),
                        account => ProcessPaymentOption<IPaymentOption>(new PayWithNewCreditCardAccountOption(account, Language), processNewOption));
                    break;
                case PayWithNewGiftCardOption newGiftCardOption:
                    ShowSubViewModel<PayWithNewGiftCardViewModel, GiftCardAccount>(
                        new PayWithNewGiftCardViewModel.NavigationParameters(newGiftCardOption.Description, decimal.Zero, RemainingBalance, newGiftCardOption.Scheme.Id, null),
                        account => ProcessPaymentOption<IPaymentOption>(new PayWithNewGiftCardAccountOption(account, Language), processNewOption));
                    break;
				case PayWithNewCreditCardAccountOption creditCardAccountOption:
					// An already added card reopens the same screen with its account as JSON, and
					// the result replaces the old entry.
					var creditCardAccountJson = _jsonConverter.SerializeObject(creditCardAccountOption.Account);
					ShowSubViewModel<PayWithNewCreditCardViewModel, CreditCardAccount>(
						new PayWithNewCreditCardViewModel.NavigationParameters(paymentOption.Description, paymentOption.Amount, RemainingBalance, creditCardAccountJson, Restaurant.Country),
						account => ProcessPaymentOption<IPaymentOption>(new PayWithNewCreditCardAccountOption(account, Language), processEditedNewOption));
					break;
				case PayWithNewGiftCardAccountOption giftCardAccountOption:
					var giftCardAccountJson = _jsonConverter.SerializeObject(giftCardAccountOption.Account);
					ShowSubViewModel<PayWithNewGiftCardViewModel, GiftCardAccount>(
						new PayWithNewGiftCardViewModel.NavigationParameters(paymentOption.Description, paymentOption.Amount, RemainingBalance, giftCardAccountOption.Account.BillingSchemeId, giftCardAccountJson),
						account => ProcessPaymentOption<IPaymentOption>(new PayWithNewGiftCardAccountOption(account, Language), processEditedNewOption));
					break;
            }
        }

		/// <summary>
		/// Applies the result, then runs Continue when nothing is left to pay. Continue still runs
		/// its own validation.
		/// </summary>
		private void ProcessPaymentOption<T>(T result, Action<T> processor)
		{
			processor(result);
			if (RemainingBalance == decimal.Zero)
            {
				//something was selected with a non-zero amount, and indeed there is no remaining balance -> skip the "continue" step
				ContinueCommand.Execute(null);
            }
			RaisePropertyChanged(() => RemainingBalance);
		}

		/// <summary>
		/// Built once and cached. Saved accounts are deleted through the user service first, while
		/// newly added card or gift card options are only removed locally. The removal happens in
		/// the success callback, on the collection's own thread, after the background task sets
		/// removeOption.
		/// </summary>
		public ICommand DeleteBillingAccountCommand => 
			_deleteAccountCommand ??=
				new MvvmCross.Core.ViewModels.MvxCommand<IPaymentOption>(async (option) =>
				{
					var removeOption = false;
					Func<OperationResult> successCallback = () => {
						if (removeOption) PaymentOptions.Remove(option);
						return OperationResult.NoMessage();
					};
				
					await SafeOperation(
						Task.Run(async () =>
						{
							CurrentCommand = DeleteBillingAccountCommand;
							if (option is PayWithBillingAccountOption billingOption)
							{
								await UserService.DeleteBillingAccount(billingOption.Account.AccountId);
								removeOption = true;
							}
							else if (option is PayWithNewGiftCardAccountOption || option is PayWithNewCreditCardAccountOption)
							{
								removeOption = true;
							}
						}),
						() => IsDeletingBillingAccount,
                        onSuccess: successCallback);
				});

		/// <summary>
		/// Built once and cached, and runs only if ValidateForSubmission succeeds. Navigation
		/// happens only after SanitizeTip completes without error.
		/// </summary>
		public ICommand ContinueCommand => 
			_continueCommand ??=
				ValidatedCommand(async () =>
					{
						Func<OperationResult> successCallback = () => 
						{
							//the new credit card and new gift card won't be saved in case they didn't complete payment (free lunch), so don't transfer them
							_stateManager.CurrentPaymentOptions = PaymentOptions.Where(o =>
								!(o is PayWithNewCreditCardOption) &&
								!(o is PayWithNewGiftCardOption));

							// Restaurants that need a phone number get that step before the order
							// is placed.
							if (Restaurant.RequiresPhoneNumber)
							{
								ShowViewModel<CollectPhoneNumberViewModel>();
							}
							else
							{
							    ShowViewModel<PlaceOrderViewModel>();
							}
							return OperationResult.NoMessage();
						};

						await SafeOperation(SanitizeTip(), onSuccess: successCallback);
					}, ValidateForSubmission);

		/// <summary>
		/// the various payment options can affect the tip favorably for the customer (according to Restaurant) -> need to make sure it happens server side
		/// </summary>
		/// <returns></returns>
		private async Task SanitizeTip()
		{
			// Clears the basket tip on the server only when it is positive, then zeroes the tip on
			// every option.
			Func<Task> wipeTip = async () =>
			{
				if (CurrentBasket.Tip > decimal.Zero)
					await BasketService.SetTip(decimal.Zero);
				foreach (var option in PaymentOptions)
				{
					option.Tip = decimal.Zero;
				}
			};

			// Only options with a positive amount count as chosen.
			var chosenPayments = PaymentOptions.Where(o => o.Amount > decimal.Zero).ToArray();
			if (CurrentBasket.Tip == decimal.Zero || chosenPayments.Length == 0)
			{
				//all tips are reset to zero because we aren't obligated to keep any non-zero
				await wipeTip();
				return;
			}

			// Example: basket tip 5 with one option paying everything puts 5 on that option and 0
			// on the rest.
			if (chosenPayments.Length == 1)
			{
				//the full amount goes on one option -> set the tip as calculated
				var chosenPayment = chosenPayments[0];
				foreach (var option in PaymentOptions)
					option.Tip = ReferenceEquals(option, chosenPayment) ? CurrentBasket.Tip : decimal.Zero;
				return;
			}

			//charge is split between many options.  See if we already have anything on file to respect, otherwise zero it all out
			var tipOptions = PaymentOptions.Where(o => o.Tip > decimal.Zero).ToArray();
			// A split payment keeps its tip only when exactly one option carries it, the value
			// equals the basket tip, and that option still pays something. In every other case the
			// tip is wiped on the server too.
			if (tipOptions.Length == 1 && tipOptions[0].Tip == CurrentBasket.Tip && tipOptions[0].Amount > decimal.Zero)
				return; //a payment has been successfully earmarked for recieving the tip
			await wipeTip();
		}

		private CommandValidationResult ValidateForSubmission()
        {
            CurrentCommand = ContinueCommand;
			// A zero balance passes, whatever the split-payment setting.
			if (RemainingBalance == decimal.Zero)
			{
				return CommandValidationResult.Success();
			}
			// The count includes the fixed entries, so it is usually above one once any scheme
			// adds a fixed entry.
			if (_restaurant.SupportsSplitPayments && PaymentOptions.Count() > 1)
			{
				return CommandValidationLocalizedFailure("PaymentOptions_BalanceRemaining", GeneralError, RemainingBalance.ToString("C"));
			}
			return CommandValidationLocalizedFailure("PaymentOptions_ChoosePayment", GeneralError);
		}

		public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
		{
			var bindings = new LoadingIndicatorBindings();
			// Shows the "delete card" message while IsDeletingBillingAccount is true.
			bindings.Add(vm => ((PaymentOptionsViewModel)vm).IsDeletingBillingAccount, Language.GetText("PaymentOptions_DeleteCard"));
			return bindings;
		}

		protected override void OnDispose()
		{
			// Null when Init returned early, in which case nothing was subscribed.
			if (PaymentOptions != null)
				PaymentOptions.CollectionChanged -= OnPaymentOptionsChanged;
			base.OnDispose();
		}
	}
}
