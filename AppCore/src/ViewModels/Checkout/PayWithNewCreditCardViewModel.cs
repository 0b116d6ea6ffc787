/*
 * Collects the details of a new credit card into a single CreditCardAccount and hands it back to
 * the caller through ReturnResult. The bound properties read and write that account directly,
 * except the expiry month, which is kept as raw text and parsed only at validation and submission.
 * Init can replace the account with a serialized one passed in the navigation parameters.
 * AddPaymentCommand pairs ValidateForSubmission with an action that copies the parsed month, the
 * amount and the formatted zip code into the account before returning it. SelectCountryCommand
 * lets the user pick the billing country from the restaurant's supported countries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Constants;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform.Platform;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithNewCreditCardViewModel : PaymentOptionViewModelBase, IReturn<CreditCardAccount>
    {
        /// <summary>
        /// Codes passed with each validation failure so the view can tell which field was rejected;
        /// a missing and a malformed zip code both use 105.
        /// </summary>
        public const int CreditCardNumberError = 101;
        public const int ExpirationMonthError = 102;
        public const int ExpirationYearError = 103;
        public const int CvvError = 104;
        public const int BillingZipCodeError = 105;

        private readonly IMvxJsonConverter _jsonConverter;

        private CreditCardAccount _account;
        /// <summary>
        /// Holds whatever the user typed, so a blank or partly entered month is never turned into a
        /// number early.
        /// </summary>
        private string _expiryMonth;

        private ICommand _selectCountryCommand;
        private ICommand _addPaymentCommand;

        public PayWithNewCreditCardViewModel(
            IMvxMessenger messenger,
            Services.IBasketService basketService,
            IAppConfiguration configuration,
            Services.IUserService userService,
            IMvxJsonConverter jsonConverter,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            Services.ISearchService searchService,
            Services.IDialogInputService inputService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, searchService, inputService)
        {
            _jsonConverter = jsonConverter;

            // Starts with SaveOnFile taken from the base class's CanSaveOnFile; if Init
            // deserializes an account, this object and its default are replaced entirely.
            _account = new CreditCardAccount()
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
                RaisePropertyChanged(() => CardNumber);
            }
        }

        public int? ExpiryYear
        {
            // A stored year of zero or less reads as null, and the setter stores null as 0, so a
            // cleared field stays null and fails the HasValue check in validation.
            get => _account.ExpiryYear <= 0 ? null : (int?)_account.ExpiryYear;

            set
            {
                _account.ExpiryYear = value.GetValueOrDefault();
                RaisePropertyChanged(() => ExpiryYear);
            }
        }

        public string ExpiryMonth
        {
            get => _expiryMonth;

            set
            {
                var trimmed = value?.Trim();
                // Whitespace-only input becomes null, and " 7 " is stored as "7".
                _expiryMonth = string.IsNullOrEmpty(trimmed) ? null : trimmed;
                RaisePropertyChanged(() => ExpiryMonth);
            }
        }

        public string CVV
        {
            get => _account.CVV;

            set
            {
                _account.CVV = value;
                RaisePropertyChanged(() => CVV);
            }
        }

        public string ZipCode
        {
            get => _account.ZipCode;

            set
            {
                _account.ZipCode = value;
                RaisePropertyChanged(() => ZipCode);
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

        public string BillingCountry
        {
            get => _account.BillingCountry;

            set
            {
                _account.BillingCountry = value;
                RaisePropertyChanged(() => BillingCountry);
            }
        }

        /// <summary>
        /// These limits are exposed to the view; CVVMaxLength is also the upper bound checked in
        /// ValidateForSubmission.
        /// </summary>
        public int CardNumberFormattedMaxLength { get => 22; }
        public int ExpiryYearMaxLength { get => 4; }
        public int ExpiryMonthMaxLength { get => 2; }
        public int CVVMaxLength { get => 4; }
        /// <summary>
        /// The selector appears only when the restaurant lists two or more countries; with one or
        /// none the user cannot change the country.
        /// </summary>
        public bool ShowCountrySelector { get => !Restaurant.SupportedCountries.IsNullOrEmpty() && Restaurant.SupportedCountries.Count > 1; }

        public async Task Init(NavigationParameters parameters)
        {
            // Runs inside SafeOperation on a background task, with InitResultError and
            // InitResultSuccess as the outcome callbacks.
            await SafeOperation(Task.Run(async () =>
            {
                await Initialize(parameters);

                // This writes into the account created by the constructor, so it survives only
                // when no serialized account follows; a deserialized account brings its own
                // billing country.
                BillingCountry = parameters.VendorCountry;

                if (!string.IsNullOrEmpty(parameters.SerializedCreditCardAccount))
                {
                    _account = _jsonConverter.DeserializeObject<CreditCardAccount>(parameters.SerializedCreditCardAccount);
                    // Converts the stored integer back to text for the month field, so 7 becomes
                    // "7" and an unset 0 becomes "0", which later fails the 1 to 12 check.
                    ExpiryMonth = _account.ExpiryMonth.ToString();

                    // The account was swapped without going through the setters, so every bound
                    // property is announced here to refresh the view.
                    RaisePropertyChanged(() => CardNumber);
                    RaisePropertyChanged(() => ExpiryYear);
                    RaisePropertyChanged(() => CVV);
                    RaisePropertyChanged(() => ZipCode);
                    RaisePropertyChanged(() => BillingCountry);
                    RaisePropertyChanged(() => SaveOnFile);
                }
            }), null, false, InitResultError, InitResultSuccess, null, false);
        }

        public ICommand SelectCountryCommand
        {
            get => _selectCountryCommand ?? (_selectCountryCommand = new MvxCommand(async () =>
            {
                // Marks this command as current; both exit paths publish the finished message so
                // the caller is not left waiting.
                CurrentCommand = SelectCountryCommand;
                
                if (!ShowCountrySelector)
                {
                    PublishCommandFinishedMessage();
                    return;
                }

                Services.ChoiceListDialogParameters dialogParams = new Services.ChoiceListDialogParameters
                {
                    Title = Language.GetText(LocalizableStrings.PayWithNewCreditCard_SelectCountryLabel),
                    Choices = Restaurant.SupportedCountries.Select(country => country.GetFullCountryName()).ToList(),
                    NeutralButton = Language.GetText(LocalizableStrings.Button_Cancel)
                };

                var selection = await InputService.GetChoiceListAsync(dialogParams);

                // The choices were built from SupportedCountries in the same order, so the chosen
                // index maps straight back to that list; cancelling leaves the country unchanged.
                if (selection.HasValue)
                    BillingCountry = Restaurant.SupportedCountries[selection.Value];

                PublishCommandFinishedMessage();
            }));
        }

        public override ICommand AddPaymentCommand
        {
            get => _addPaymentCommand ?? (_addPaymentCommand = ValidatedCommand(() =>
            {
                // Month text is parsed here again, so "07" is stored as 7, and the zip code is
                // normalised with FormatZipCode before the account is returned.
                _account.ExpiryMonth = ParseInt(_expiryMonth);
                _account.Amount = Amount;
                _account.ZipCode = _account.ZipCode.FormatZipCode();
                ReturnResult(_account);
            },
            ValidateForSubmission));
        }

        public void LogCardScanEvent(CardScanEventType eventType)
        {
            // Every card scan event is logged under the "CardScan" category with the enum name as
            // the action and "CardIO" as the label.
            LogEvent("CardScan", eventType.ToString(), "CardIO");
        }

        public enum CardScanEventType { Opened, Cancelled, Failed, Completed }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned: card number, CVV, zip
        /// presence, zip format, month, year, expiry date, then the base class checks. For example,
        /// a month of "13" parses to 13 and fails with ExpirationMonthError.
        /// </summary>
        protected override CommandValidationResult ValidateForSubmission()
        {
            CurrentCommand = AddPaymentCommand;

            if (!CardNumber.IsValidCreditCardNumber())
                return CommandValidationLocalizedFailure(LocalizableStrings.PayWithNewCreditCard_Validation_ErrorMessage_CreditCardNumber, CreditCardNumberError);

            // Accepts three or four characters; the characters themselves are not checked here.
            if (string.IsNullOrWhiteSpace(CVV) || CVV.Length < 3 || CVV.Length > CVVMaxLength)
                return CommandValidationLocalizedFailure(LocalizableStrings.PayWithNewCreditCard_Validation_ErrorMessage_Cvv, CvvError);

            if (string.IsNullOrWhiteSpace(ZipCode))
                return CommandValidationLocalizedFailure(LocalizableStrings.PayWithNewCreditCard_Validation_ErrorMessage_MissingBillingZipCode, BillingZipCodeError);

            if (!ZipCode.IsValidZipCode())
                return CommandValidationLocalizedFailure(LocalizableStrings.PayWithNewCreditCard_Validation_ErrorMessage_InvalidBillingZipCode, BillingZipCodeError);

            int month = ParseInt(_expiryMonth);
            if (month < 1 || month > 12)
                return CommandValidationLocalizedFailure(LocalizableStrings.PayWithNewCreditCard_Validation_ErrorMessage_ExpirationMonth, ExpirationMonthError);

            if (!ExpiryYear.HasValue)
                return CommandValidationLocalizedFailure(LocalizableStrings.PayWithNewCreditCard_Validation_ErrorMessage_ExpirationYear, ExpirationYearError);

            // The card counts as valid through the last day of its month, so month 2 of a non-leap
            // year gives day 28.
            DateTime expiry = new DateTime(ExpiryYear.Value, month, DateTime.DaysInMonth(ExpiryYear.Value, month));
            // The check compares against today's date at midnight, so a card expiring today still
            // passes. This failure uses GeneralError instead of one of the field error codes.
            if (expiry.Ticks < DateTime.Now.Date.Ticks)
                return CommandValidationLocalizedFailure(LocalizableStrings.PayWithNewCreditCard_Validation_ErrorMessage_ExpirationInPast, GeneralError);

            return base.ValidateForSubmission();
        }

        private int ParseInt(string value)
        {
            // Null, empty or non-numeric text yields -1, which always falls outside the month
            // range.
            int result = -1;
            return int.TryParse(value, out result) ? result : -1;
        }

        public class NavigationParameters : PaymentOptionNavigationParametersBase
        {
            /// <summary>
            /// JSON form of a CreditCardAccount; when present, Init deserializes it into the
            /// account being edited.
            /// </summary>
            public string SerializedCreditCardAccount { get; set; }

            public string VendorCountry { get; set; }

            public NavigationParameters() { }

            public NavigationParameters(string description, decimal amount, decimal remainingBalance, string serializedCreditCardAccount = null, string vendorCountry = null)
                : base(description, amount, remainingBalance)
            {
                SerializedCreditCardAccount = serializedCreditCardAccount;
                VendorCountry = vendorCountry;
            }
        }
    }
}
