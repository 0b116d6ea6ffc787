/*
 * Collects sign-up details, checks them, and creates an account through the user service. If that
 * leaves the user logged in, it stores the rewards opt-in while keeping the other contact options
 * as they were. Init loads the supported countries and the current country from the state manager,
 * defaulting to "US", and returns true at once if a user is already logged in. Every country
 * change, whether from Init or the selection dialog, resets the opt-in to match that country.
 * IsCreatingAccount serves both as the busy flag for account creation and as the source of the
 * loading indicator.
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
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
    [DoesNotRequireLoading]
    public class CreateAccountViewModel : ViewModelBase, IReturn<bool>
    {
        public class NavigationParameters : SubViewModelParametersBase { }
        /// <summary>
        /// Error codes sent with validation failures to identify the failing field. Both
        /// confirm-password checks share ConfirmPasswordError.
        /// </summary>
        public const int EmailError = 1;
        public const int PasswordError = 2;
        public const int ConfirmPasswordError = 3;
        public const int FirstNameError = 4;
        public const int LastNameError = 5;
        /// <summary>
        /// Fallback when there is no current restaurant or it has no country. It is also the only
        /// country whose opt-in defaults to on.
        /// </summary>
        private const string CountryUnitedStates = "US";

        private string _email;
        private string _password;
        private string _confirmPassword;
        private string _firstName;
        private string _lastName;
        private bool _isCreatingAccount;
        private IList<string> _supportedCountries;
        private bool _optInRewardsAndDeals;
        private string _currentCountry;
        private ICommand _selectCountryCommand;
        private ICommand _createAccountCommand;

        public CreateAccountViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IStateManager stateManager,
            IDialogInputService inputService) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, stateManager: stateManager, inputService: inputService)
        {
            
        }

        public void Init(NavigationParameters parameters)
        {
            // Sub-view-model setup runs before the state manager values are read.
            InitSubViewModel(parameters);

            SupportedCountries = StateManager.SupportedCountries;
            // With no current restaurant this becomes "US", and the CurrentCountry setter then
            // sets OptInRewardsAndDeals to true.
            CurrentCountry = StateManager.CurrentRestaurant?.Country ?? CountryUnitedStates;

            // The user may have logged in via the "Restore a Previous Account" link, in which case we don't
            // need to continue trying to create a new account.
            if (StateManager.IsUserLoggedIn)
                ReturnResult(true);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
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

        public bool IsCreatingAccount
        {
            get => _isCreatingAccount;
            set => SetProperty(ref _isCreatingAccount, value);
        }

        /// <summary>
        /// True only with two or more countries. A null, empty or single-entry list hides the
        /// selector.
        /// </summary>
        public bool ShowCountrySelector => !SupportedCountries.IsNullOrEmpty() && SupportedCountries.Count > 1;

        public IList<string> SupportedCountries
        {
            get => _supportedCountries;
            private set
            {
                // ShowCountrySelector is derived from this list, so it is re-raised as well.
                SetProperty(ref _supportedCountries, value);
                RaisePropertyChanged(() => ShowCountrySelector);
            }
        }

        public bool OptInRewardsAndDeals
        {
            get => _optInRewardsAndDeals;
            set => SetProperty(ref _optInRewardsAndDeals, value);
        }

        public string CurrentCountry
        {
            get => _currentCountry;
            private set
            {
                SetProperty(ref _currentCountry, value);
                // Any earlier opt-in choice is overwritten. Picking a country other than "US"
                // after the box was ticked sets it back to false.
                OptInRewardsAndDeals = _currentCountry == CountryUnitedStates;
                
            }
        }

        public ICommand SelectCountryCommand => _selectCountryCommand ?? (
            _selectCountryCommand = new MvxCommand(async () =>
            {
                // Records this command as current before any early return or dialog.
                CurrentCommand = SelectCountryCommand;

                // With no choice to offer, the command ends at once but still publishes its
                // finished message.
                if (!ShowCountrySelector)
                {
                    PublishCommandFinishedMessage();
                    return;
                }
                
                var dialogParams = new ChoiceListDialogParameters
                {
                    Title = Language.GetText("CreateAccount_SelectCountry"),
                    Choices = SupportedCountries.Select(country => country.GetFullCountryName()).ToList(),
                    NeutralButton = Language.GetText("Button_Cancel")
                };

                // Ask the user to choose a country. If they choose one, change the country
                int? selection = await InputService.GetChoiceListAsync(dialogParams);
                // A null selection, such as a cancel, leaves the current country unchanged.
                if (selection.HasValue)
                    CurrentCountry = SupportedCountries[selection.Value];
                PublishCommandFinishedMessage();
            }));

        public ICommand CreateAccountCommand => _createAccountCommand ?? (_createAccountCommand = ValidatedCommand(async () =>
            {
                // IsCreatingAccount is passed as the busy flag for this operation. The command's
                // last argument blocks it while that flag is true, which stops double submits. A
                // refusal, such as an e-mail already registered, is shown to the user.
                await SafeOperation(Task.Run(async () =>
                    {
                        // Login state is checked afterwards, and contact options are written only
                        // for a logged-in user.
                        await UserService.CreateAccount(FirstName, LastName, Email, Password);

                        if (StateManager.IsUserLoggedIn)
                        {
                            // The current options are fetched first so that only the rewards flag
                            // changes. FollowUps, Upsell and EmailReceipts are passed back
                            // unchanged.
                            ContactOptions contactOptions = await UserService.GetContactOptions();
                            await UserService.UpdateContactOptions(OptInRewardsAndDeals,
                                contactOptions.FollowUps,
                                contactOptions.Upsell,
                                contactOptions.EmailReceipts);
                        }
                    }),
                    () => IsCreatingAccount,
                    onSuccess: OnCreateAccountSuccess);
            },
            ValidateForm,
            () => !IsCreatingAccount));

        /// <summary>
        /// A new command is created on every read rather than cached.
        /// </summary>
        public ICommand ToggleOptInRewardsAndDealsCommand => new MvxCommand(() => OptInRewardsAndDeals = !OptInRewardsAndDeals);

        /// <summary>
        /// Runs as the success callback of the account-creation operation and never supplies a
        /// message.
        /// </summary>
        private OperationResult OnCreateAccountSuccess()
        {
            // If the user logged in before completing the full checkout process, we might have just logged
            // in by completing the create account screen. If so, dismiss this screen so they can continue checkout.
            if (StateManager.IsUserLoggedIn)
                ReturnResult(true);

            return OperationResult.NoMessage();
        }

        private CommandValidationResult ValidateForm()
        {
            // Records the create command as current so validation failures are attributed to it.
            CurrentCommand = CreateAccountCommand;
            //Email Validation
            if (!Email.IsValidEmailAddress())
                return CommandValidationLocalizedFailure(
                    "CreateAccount_Validation_ErrorMessage_Email",
                    EmailError);

            //Password Validation
            if (!Password.IsValidPassword())
                return CommandValidationLocalizedFailure(
                    "CreateAccount_Validation_ErrorMessage_Password",
                    PasswordError);

            if (string.IsNullOrWhiteSpace(ConfirmPassword))
                return CommandValidationLocalizedFailure(
                    "CreateAccount_Validation_ErrorMessage_ConfirmPassword",
                    ConfirmPasswordError);

            // This is an exact string comparison, so passwords that differ only in letter case
            // count as a mismatch.
            if (Password != ConfirmPassword)
                return CommandValidationLocalizedFailure(
                    "CreateAccount_Validation_ErrorMessage_PasswordsDoNotMatch",
                    ConfirmPasswordError);

            //First Name Validation
            if (string.IsNullOrWhiteSpace(FirstName))
                return CommandValidationLocalizedFailure(
                    "CreateAccount_Validation_ErrorMessage_FirstName",
                    FirstNameError);

            //Last Name Validation
            if (string.IsNullOrWhiteSpace(LastName))
                return CommandValidationLocalizedFailure(
                    "CreateAccount_Validation_ErrorMessage_LastName",
                    LastNameError);

            return CommandValidationResult.Success();
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();

            // The indicator follows IsCreatingAccount and shows the localized text while an
            // account is being created.
            bindings.Add(vm => ((CreateAccountViewModel)vm).IsCreatingAccount, Language.GetText("CreateAccount_LoadingIndicator"));

            return bindings;
        }
    }
}
