/*
 * Collects a guest's name, e-mail address and phone number for checkout. Init prefills them from
 * the key-value store, and once ContinueCommand passes ValidateForm they are written back under
 * the same key before moving on to the payment options. The saved record is the one Init reads
 * next time, so the form reopens with the last details entered, the phone number in its cleaned
 * form.
 */
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.User
{
    /// <summary>
    /// Guest checkout details. They are kept in the key-value store, where order placement reads
    /// them, and checkout continues to the payment options.
    /// </summary>
    [DoesNotRequireLoading]
    public class GuestUserInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Codes passed with each validation failure to tell which field failed; they follow the
        /// order in which ValidateForm checks the fields.
        /// </summary>
        public const int FirstNameError = 0;
        public const int LastNameError = 1;
        public const int EmailError = 2;
        public const int ContactNumberError = 3;

        private readonly IKeyValueStore _keyValueStore;

        private string _firstName;
        private string _lastName;
        private string _emailAddress;
        private string _contactNumber;
        private ICommand _continueCommand;

        public GuestUserInfoViewModel(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine,
            IKeyValueStore keyValueStore)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;
        }

        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value);
        }

        public string ContactNumber
        {
            get => _contactNumber;
            set => SetProperty(ref _contactNumber, value);
        }

        /// <summary>
        /// Prefills the form with the details of the guest's last checkout, if any are stored.
        /// </summary>
        public void Init()
        {
            // Null means no guest checkout has been saved yet, and the fields keep their current
            // values.
            var details = _keyValueStore.Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails);
            if (details == null)
                return;

            FirstName = details.FirstName;
            LastName = details.LastName;
            EmailAddress = details.EmailAddress;
            ContactNumber = details.ContactNumber;
        }

        /// <summary>
        /// Built once on first read and cached, so ValidateForm always records the same instance.
        /// The details are stored before the finished message and the navigation, so the next
        /// screen finds them already saved. Only the phone number is cleaned, after validation has
        /// accepted the raw text.
        /// </summary>
        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = ValidatedCommand(() =>
            {
                _keyValueStore.Store(KeyValuePair.StoreKey.GuestUserDetails, new GuestUserDetails
                {
                    FirstName = FirstName,
                    LastName = LastName,
                    EmailAddress = EmailAddress,
                    ContactNumber = ContactNumber.CleanPhoneNumber()
                });

                PublishCommandFinishedMessage();
                ShowViewModel<PaymentOptionsViewModel>();
            },
            ValidateForm));

        /// <summary>
        /// Checks run in order and stop at the first failure.
        /// </summary>
        private CommandValidationResult ValidateForm()
        {
            // Set before any check, so the command is recorded whether the form passes or fails.
            CurrentCommand = ContinueCommand;

            if (string.IsNullOrWhiteSpace(FirstName))
                return CommandValidationLocalizedFailure("GuestUserInfo_Validation_ErrorMessage_FirstName", FirstNameError);

            // With FirstName "Ann" and a LastName of only spaces, this returns the last-name
            // failure with code 1, and the e-mail and phone checks never run.
            if (string.IsNullOrWhiteSpace(LastName))
                return CommandValidationLocalizedFailure("GuestUserInfo_Validation_ErrorMessage_LastName", LastNameError);

            if (!EmailAddress.IsValidEmailAddress())
                return CommandValidationLocalizedFailure("GuestUserInfo_Validation_ErrorMessage_EmailAddress", EmailError);

            if (!ContactNumber.IsValidPhoneNumber())
                return CommandValidationLocalizedFailure("GuestUserInfo_Validation_ErrorMessage_ContactNumber", ContactNumberError);

            return CommandValidationResult.Success();
        }
    }
}
