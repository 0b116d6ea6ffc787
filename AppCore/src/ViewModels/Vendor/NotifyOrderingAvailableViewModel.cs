/*
 * Drives a screen where the user asks to be told when a vendor starts taking orders. Init takes
 * the email from the navigation parameters and loads the vendor's restaurant through the search
 * service. NotifyCommand runs Validate first, which rejects an email that fails the address check
 * with the code InvalidEmail. If the email passes, the command sends the restaurant id and trimmed
 * email through the user service and raises OnNotifySuccess on success.
 * IsNotifyingOrderingAvailability is passed to SafeOperation as the operation flag and is bound to
 * the loading indicator message.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using AppCore.Logging;
using AppCore.Extensions;

namespace AppCore.ViewModels.Vendor
{
    public class NotifyOrderingAvailableViewModel : ViewModelBase
    {
        public event EventHandler OnNotifySuccess;

        private readonly ISearchService _searchService;

        /// <summary>
        /// Error code attached to the validation failure when the email check fails.
        /// </summary>
        public const int InvalidEmail = 100;

        private Restaurant _restaurant;
        private string _email;

        private bool _isNotifyingOrderingAvailability;

        public class NavigationParameters
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(long vendorId, string email)
            {
                VendorId = vendorId;
                Email = email;
            }

            public long VendorId { get; set; }
            public string Email { get; set; }
        }

        public NotifyOrderingAvailableViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
        }

        private ICommand _notifyCommand;

        public async Task Init(NavigationParameters parameters)
        {
            // Email is set before the lookup starts, so it is already in place if loading the
            // restaurant fails.
            Email = parameters.Email;
            await SafeOperation(Task.Run(async () =>
                {
                    // Restaurant is assigned inside Task.Run, so its property-changed notification
                    // is raised from that task and not after SafeOperation returns.
                    return Restaurant = await _searchService.GetRestaurant(parameters.VendorId);
                }),  
                errorHandler: InitResultError,
                onSuccess: InitResultSuccess);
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

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public bool IsNotifyingOrderingAvailability
        {
            get => _isNotifyingOrderingAvailability;
            set
            {
                _isNotifyingOrderingAvailability = value;
                RaisePropertyChanged(() => IsNotifyingOrderingAvailability);
            }
        }

        /// <summary>
        /// The command is built on first access and cached in _notifyCommand. It reads
        /// Restaurant.Id only when it runs, so it relies on Init having loaded a restaurant.
        /// Validation checks Email as typed, while the request sends the trimmed value.
        /// </summary>
        public ICommand NotifyCommand => _notifyCommand ?? (_notifyCommand = ValidatedCommand(
            async () =>
            {
                await SafeOperation(UserService.NotifyOrderingAvailable(Restaurant.Id, Email.Trim()),
                    operationFlag: () => IsNotifyingOrderingAvailability,
                    onSuccess: OnNotifyOrderingAvailableSuccess);
            },
            Validate
        ));

        private OperationResult OnNotifyOrderingAvailableSuccess()
        {
            // Listeners get EventArgs.Empty, so they learn only that the request succeeded.
            OnNotifySuccess?.Invoke(this, EventArgs.Empty);
            return OperationResult.NoMessage();
        }

        private CommandValidationResult Validate()
        {
            // CurrentCommand is set each time validation runs, before the email is checked.
            CurrentCommand = NotifyCommand;

            return !Email.IsValidEmailAddress() ?
                CommandValidationFailure(
                    Language.GetText("NotifyOrderingAvailable_Error_InvalidEmail"),
                    InvalidEmail
                ) :
                CommandValidationResult.Success();
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // The cast assumes the bound view model is this type, and the lambda reads the flag
            // set during the notify request.
            bindings.Add(vm => ((NotifyOrderingAvailableViewModel)vm).IsNotifyingOrderingAvailability, Language.GetText("NotifyOrderingAvailable_LoadingIndicator_Message"));

            return bindings;
        }
    }
}
