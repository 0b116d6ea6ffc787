/*
 * Collects the contact number for checkout. Init prefills the number. ContinueCommand validates
 * it, writes the cleaned number onto the current basket, publishes the command-finished message
 * and shows PlaceOrderViewModel.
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
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.Checkout
{
    /// <summary>
    /// Asks for the contact number a restaurant requires. The number is put on the current basket,
    /// where order placement reads it, and checkout continues to placing the order.
    /// </summary>
    [DoesNotRequireLoading]
    [BasketRequired]
    public class CollectPhoneNumberViewModel : ViewModelBase
    {
        public const int PhoneNumberError = 0;

        /// <summary>
        /// Read only in Init, to get the stored guest details.
        /// </summary>
        private readonly IKeyValueStore _keyValueStore;

        private string _phoneNumber;
        private ICommand _continueCommand;

        public CollectPhoneNumberViewModel(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine,
            IKeyValueStore keyValueStore)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value);
        }

        /// <summary>
        /// Prefills the number already on the basket, or else a guest's stored contact number.
        /// </summary>
        public void Init()
        {
            PhoneNumber = CurrentBasket.ContactNumber;
            // The guest's stored number is used only when the basket has none and nobody is signed
            // in; with nothing stored, the number stays empty.
            if (string.IsNullOrEmpty(PhoneNumber) && !StateManager.IsUserLoggedIn)
                PhoneNumber = _keyValueStore.Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails)?.ContactNumber;
        }

        /// <summary>
        /// Created once and cached, so bindings keep the same command instance.
        /// </summary>
        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = ValidatedCommand(() =>
            {
                // Validation checks the number as typed; the basket keeps the cleaned form.
                CurrentBasket.ContactNumber = PhoneNumber.CleanPhoneNumber();

                // The finished message goes out before navigation starts.
                PublishCommandFinishedMessage();
                ShowViewModel<PlaceOrderViewModel>();
            },
            ValidateForm));

        private CommandValidationResult ValidateForm()
        {
            CurrentCommand = ContinueCommand;

            if (!PhoneNumber.IsValidPhoneNumber())
                return CommandValidationLocalizedFailure("CollectPhoneNumber_Validation_ErrorMessage_PhoneNumber", PhoneNumberError);

            return CommandValidationResult.Success();
        }
    }
}
