/*
 * Collects a gift card number and optional PIN during checkout, validates them against the rules
 * of a gift card billing scheme and returns the resulting GiftCardAccount to the caller. Init
 * loads the billing scheme by id, takes the card number and PIN length limits from its "number"
 * and "pin" fields, and either starts a fresh account or restores one from JSON. The add-payment
 * command then validates input, asks the basket service whether a PIN is needed, fetches the card
 * balance when the scheme supports it, and returns the account only once it is accepted. Changing
 * the card number clears the cached PIN check and balance, so each new number goes through both
 * steps again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.ViewModels.Base;
using MvvmCross.Localization;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithNewGiftCardViewModel : PaymentOptionViewModelBase, IReturn<GiftCardAccount>
    {
        /// <summary>
        /// Carries the billing scheme id and, optionally, a JSON-serialized GiftCardAccount; when
        /// the JSON is present, Init restores that account instead of starting a new one.
        /// </summary>
        public class NavigationParameters : PaymentOptionNavigationParametersBase
        {
            public NavigationParameters() { }
            public NavigationParameters(string description, decimal amount, decimal remainingBalance, long schemeBillingSchemeId, string serializedGiftCardAccount = null) : base(description, amount, remainingBalance)
            {
                BillingSchemeId = schemeBillingSchemeId;
                SerializedGiftCardAccount = serializedGiftCardAccount;
            }
            public long BillingSchemeId { get; set; }

            public string SerializedGiftCardAccount { get; set; }
        }

        /// <summary>
        /// Error codes attached to validation failures and to the error result, so the view can
        /// tell whether the card number or the PIN field failed.
        /// </summary>
        public const int CreditCardNumberError = 101;
        public const int PinError = 102;

        private readonly IMvxJsonConverter _jsonConverter;
        private int _minAccountLength;
        private int _minPinLength;
        private GiftCardAccount _account;
        /// <summary>
        /// Set by CheckPinRequirement and cleared whenever the card number changes or Init runs;
        /// while false, PIN input is not validated and the next add-payment press asks the service
        /// again.
        /// </summary>
        private bool _hasCheckedPinRequirement;
        /// <summary>
        /// Copied from the billing scheme; when false, the command returns the account without any
        /// balance lookup.
        /// </summary>
        private bool _canCheckBalance;
        private int _maxAccountLength;
        private int _maxPinLength;
        private bool _allowsPin;
        private bool _pinIsMandatory;

        public PayWithNewGiftCardViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IMvxJsonConverter jsonConverter,
            ISearchService searchService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, searchService, null)
        {
            _jsonConverter = jsonConverter;
            // The account exists before Init so that property getters, which read through
            // _account, work immediately; SaveOnFile starts from the base class's CanSaveOnFile.
            _account = new GiftCardAccount
            {
                SaveOnFile = CanSaveOnFile
            };
        }

        public string CardNumber
        {
            get => _account.CardNumber;
            set
            {
                _account.CardNumber = value;
                //if the account number has changed, reset the pin check and balance
                _hasCheckedPinRequirement = false;
                // A cleared balance makes AccountIsValid false, so the next submission fetches a
                // balance for the new number.
                _account.Balance = null;
                RaisePropertyChanged(() => CardNumber);
            }
        }

        public string Pin
        {
            get => _account.Pin;
            set
            {
                _account.Pin = value;
                RaisePropertyChanged(() => Pin);
            }
        }

        /// <summary>
        /// Valid only when a balance lookup succeeded and reported a positive amount; for example,
        /// a successful lookup with balance 0 gives false.
        /// </summary>
        public bool AccountIsValid => _account.Balance != null && _account.Balance.Success && _account.Balance.Balance > 0;

        public int MaxAccountLength
        {
            get => _maxAccountLength;
            set
            {
                _maxAccountLength = value;
                RaisePropertyChanged(() => MaxAccountLength);
            }
        }
        public int MaxPinLength
        {
            get => _maxPinLength;
            set
            {
                _maxPinLength = value;
                RaisePropertyChanged(() => MaxPinLength);
            }
        }

        public bool AllowsPin
        {
            get => _allowsPin;
            set
            {
                _allowsPin = value;
                RaisePropertyChanged(() => AllowsPin);
            }
        }
        public bool PinIsMandatory
        {
            get => _pinIsMandatory;
            set
            {
                _pinIsMandatory = value;
                RaisePropertyChanged(() => PinIsMandatory);
            }
        }

        public bool SaveOnFile
        {
            get => _account.SaveOnFile;
            set
            {
                _account.SaveOnFile = value;
                RaisePropertyChanged(() => SaveOnFile);
            }
        }

        /// <summary>
        /// The work runs on a background task inside SafeOperation; any exception thrown, including
        /// the scheme checks below, is routed to InitResultError instead of InitResultSuccess.
        /// </summary>
        public async Task Init(NavigationParameters parameters)
        {
            await SafeOperation(
                Task.Run(async () =>
                {
                    //get the gift card billing scheme since we'll need the validation rules for the card number
                    await Initialize(parameters);
                    var schemeId = parameters.BillingSchemeId;
                    var billingScheme = await BasketService.GetBillingScheme(schemeId);
                    if (billingScheme == null)
                        throw new Exception($"Unable to load billing scheme with id {schemeId}");
                    if (billingScheme.Type != BillingSchemeType.GiftCard)
                        throw new Exception($"Billing scheme with id {schemeId} is not a gift card billing scheme");

                    // First throws when no field is named "number", so the null check below never
                    // fails; the caught exception still fails Init.
                    var cardValueField = billingScheme.Fields.First(f => f.Name == "number");
                    if (cardValueField == null)
                        throw new Exception($"Required stored value field 'number' not found for scheme with id {schemeId}");
                    _canCheckBalance = billingScheme.CanCheckBalance;

                    if (string.IsNullOrEmpty(parameters.SerializedGiftCardAccount))
                    {
                        _account.BillingSchemeId = schemeId;
                        _account.Description = billingScheme.Name;
                    }
                    else
                    {
                        // The restored account replaces the one built in the constructor, so its
                        // own BillingSchemeId, Description and SaveOnFile values are kept as
                        // serialized.
                        _account = _jsonConverter.DeserializeObject<GiftCardAccount>(parameters.SerializedGiftCardAccount);
                    }

                    _minAccountLength = cardValueField.MinLength;
                    MaxAccountLength = cardValueField.MaxLength;

                    // The PIN field is optional; when the scheme has none, AllowsPin stays false
                    // and every PIN check and PIN validation is skipped.
                    var pinField = billingScheme.Fields.FirstOrDefault(f => f.Name == "pin");
                    if (pinField != null)
                    {
                        AllowsPin = true;

                        _minPinLength = pinField.MinLength;
                        MaxPinLength = pinField.MaxLength;
                    }

                    _hasCheckedPinRequirement = false;
                }),
                null,
                false,
                InitResultError,
                InitResultSuccess);
        }

        /// <summary>
        /// Init replaces the account without raising change notifications, so a restored card
        /// number and PIN are announced here for bound views to pick up.
        /// </summary>
        protected override OperationResult InitResultSuccess()
        {
            if (!string.IsNullOrEmpty(CardNumber))
            {
                RaisePropertyChanged(() => CardNumber);
                RaisePropertyChanged(() => Pin);
            }

            return base.InitResultSuccess();
        }

        public event EventHandler OnPinRequested;
        public event EventHandler OnAddPaymentCommandFinished;

        ICommand _addPaymentCommand;

        public override ICommand AddPaymentCommand
        {
            get
            {
                // Built once and cached; it runs only when ValidateForSubmission passes, and it is
                // disabled while IsAddingGiftCard is true.
                return _addPaymentCommand ?? (_addPaymentCommand = ValidatedCommand(async () =>
                       {
                           // These locals are shared between the background task and
                           // SuccessCallback; PinIsMandatory is written only in the callback.
                           bool pinChecked = false;
                           bool pinIsMandatory = PinIsMandatory;
                           bool needsValidAccountCheck = false;

                           // Example: on a first press where a PIN is required and no valid
                           // balance exists, the task raises OnPinRequested and returns early, so
                           // here PinIsMandatory becomes true and no message is shown; the next
                           // press then has ValidateForSubmission require the PIN.
                           OperationResult SuccessCallback()
                           {
                               if (pinChecked)
                                   PinIsMandatory = pinIsMandatory;

                               if (!needsValidAccountCheck)
                               {
                                   return OperationResult.NoMessage();
                               }

                               if (AccountIsValid)
                               {
                                   ReturnResult(_account);
                                   return OperationResult.NoMessage();
                               }

                               // A lookup that succeeded but did not give a positive balance
                               // yields the zero-balance message; a missing or failed lookup
                               // yields the not-verified message, which also mentions the PIN when
                               // it is mandatory.
                               var message = Language.GetText("PayWithNewGiftCard_CardNotAddedWithBalanceZero");
                               if (_account.Balance == null || !_account.Balance.Success)
                                   message = Language.GetText("PayWithNewGiftCard_CardNotVerified", PinIsMandatory ? " and/or PIN " : " ");
                               return OperationResult.ShowError(message, CreditCardNumberError);
                           }

                           await SafeOperation(Task.Run(async () =>
                           {
                               // The PIN requirement is asked only once per card number.
                               if (AllowsPin && !_hasCheckedPinRequirement)
                               {
                                   pinChecked = true;
                                   pinIsMandatory = await CheckPinRequirement();
                                   if (pinIsMandatory && !AccountIsValid)
                                   {
                                       //pin is required and card is not valid so we need to show the pin prompt
                                       OnPinRequested?.Invoke(this, EventArgs.Empty);
                                       return;
                                   }
                               }

                               // The amount chosen on this screen travels with the returned
                               // account.
                               _account.Amount = Amount;
                               // Without balance checking, the account is returned straight away
                               // and SuccessCallback, seeing needsValidAccountCheck false, shows
                               // no message.
                               if (!_canCheckBalance)
                               {
                                   OnAddPaymentCommandFinished?.Invoke(this, EventArgs.Empty);
                                   ReturnResult(_account);
                                   return;
                               }

                               needsValidAccountCheck = true;

                               await GetCardBalance();
                               OnAddPaymentCommandFinished?.Invoke(this, EventArgs.Empty);
                           }),
                           () => IsAddingGiftCard,
                           onSuccess: SuccessCallback);
                       },
                       ValidateForSubmission,
                       () => !IsAddingGiftCard));
            }
        }

        /// <summary>
        /// Records that the check has run before returning, so later submissions go through the PIN
        /// validation in ValidateForSubmission instead of repeating the call.
        /// </summary>
        async Task<bool> CheckPinRequirement()
        {
            var checkPinResult = await BasketService.CheckCardPinRequired(_account.BillingSchemeId, _account.CardNumber);

            _hasCheckedPinRequirement = true;
            return checkPinResult.IsPinRequired;
        }

        /// <summary>
        /// Skips the service call when the account already holds a positive successful balance;
        /// otherwise stores the result on the account, where AccountIsValid and SuccessCallback
        /// read it.
        /// </summary>
        async Task GetCardBalance()
        {
            if (AccountIsValid)
                return;

            _account.Balance = await BasketService.GetCardBalance(_account.BillingSchemeId, _account.CardNumber, _account.Pin);
        }

        /// <summary>
        /// Example: with limits 16 and 19, a 12-character number fails with the "Between" message
        /// showing 16 and 19; with both limits 16 it fails with the "Exact" message showing 16.
        /// </summary>
        protected override CommandValidationResult ValidateForSubmission()
        {
            CurrentCommand = AddPaymentCommand;

            if (string.IsNullOrWhiteSpace(CardNumber))
                return CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_CreditCardNumber", CreditCardNumberError);
            
            if (CardNumber.Length < _minAccountLength || CardNumber.Length > MaxAccountLength)
            {
                return _minAccountLength == MaxAccountLength
                    ? CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_CreditCardNumber_Exact", CreditCardNumberError, _minAccountLength)
                    : CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_CreditCardNumber_Between", CreditCardNumberError, _minAccountLength, MaxAccountLength);
            }
            
            // The PIN is checked only after the service has said it is mandatory; each PIN failure
            // also raises OnPinRequested so the PIN prompt is shown again.
            if (AllowsPin && _hasCheckedPinRequirement && PinIsMandatory)
            {
                if (string.IsNullOrWhiteSpace(Pin))
                {
                    OnPinRequested?.Invoke(this, EventArgs.Empty);
                    return CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_Pin", PinError);
                }

                if (Pin.Length < _minPinLength || Pin.Length > MaxPinLength)
                {
                    OnPinRequested?.Invoke(this, EventArgs.Empty);
                    return _minPinLength == MaxPinLength
                        ? CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_Pin_Exact", PinError, _minPinLength)
                        : CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_Pin_Between", PinError, _minPinLength, MaxPinLength);
                }
            }

            return base.ValidateForSubmission();
        }

        /// <summary>
        /// The loading indicator is tied to IsAddingGiftCard, the same flag that disables the
        /// add-payment command.
        /// </summary>
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            bindings.Add(vm => ((PayWithNewGiftCardViewModel) vm).IsAddingGiftCard, Language.GetText("PayWithNewGiftCard_Loading_AddingYourGiftCard"));
            return bindings;
        }

        private bool _isAddingGiftCard;
        public bool IsAddingGiftCard
        {
            get => _isAddingGiftCard;
            set
            {
                _isAddingGiftCard = value;
                RaisePropertyChanged(() => IsAddingGiftCard);
            }
        }
    }
}
