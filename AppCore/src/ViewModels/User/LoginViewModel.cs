/*
 * Signs a user in with e-mail and password, sends a password reset, or opens account creation as a
 * sub view model. Login and reset each run through SafeOperation with their own busy flag,
 * IsAuthenticating and IsResettingPassword. Each command's can-execute test reads that flag, so a
 * second tap is refused while its request runs. Both validators check the e-mail first and record
 * their command as CurrentCommand. A sign-in here, or a successful create-account screen, ends
 * this view model with a true result.
 */
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Localization;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.User
{
    /// <summary>
    /// View model for e-mail and password sign-in. It returns true once the user is signed in,
    /// here or through the create-account screen it opens.
    /// </summary>
    [DoesNotRequireLoading]
    public class LoginViewModel : LoginViewModelBase, IReturn<bool>
    {
        /// <summary>
        /// Failure codes for the field that failed validation; the reset check uses only
        /// EmailError.
        /// </summary>
        public const int EmailError = 1;
        public const int PasswordError = 2;

        private string _email;
        private string _password;
        /// <summary>
        /// Drives the reset busy state and, through GetLoadingIndicatorBindings, its loading text.
        /// </summary>
        private bool _isResettingPassword;
        private ICommand _loginCommand;
        private ICommand _forgotPasswordCommand;
        private ICommand _createAccountCommand;

        public LoginViewModel(IMvxMessenger messenger,
                            IBasketService basketService,
                            IAppConfiguration configuration,
                            IUserService userService,
                            ILogger logger,
                            IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        public string Title { get; private set; }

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

        public bool IsResettingPassword
        {
            get => _isResettingPassword;
            set => SetProperty(ref _isResettingPassword, value);
        }

        public void Init(NavigationParameters parameters)
        {
            InitSubViewModel(parameters);
            Title = parameters.Title;
        }

        /// <summary>
        /// Only the success path returns true, answering with OperationResult.NoMessage, where the
        /// reset answers with an info text.
        /// </summary>
        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = ValidatedCommand(async () =>
            {
                await SafeOperation(UserService.Login(Email, Password),
                    () => IsAuthenticating,
                    onSuccess: () =>
                    {
                        ReturnResult(true);
                        return OperationResult.NoMessage();
                    });
            },
            ValidateLogin,
            () => !IsAuthenticating));

        /// <summary>
        /// Sends a password reset to the e-mail address entered in the form.
        /// </summary>
        public ICommand ForgotPasswordCommand => _forgotPasswordCommand ?? (_forgotPasswordCommand = ValidatedCommand(async () =>
            {
                // The password is not needed here: ValidateForgotPassword checks only the e-mail,
                // so a blank password does not block the reset. On success the user is given the
                // localized confirmation text.
                await SafeOperation(UserService.ResetPassword(Email),
                    () => IsResettingPassword,
                    onSuccess: () => OperationResult.ShowInfo(Language.GetText("Login_ForgotPassword_ReportInfo")));
            },
            ValidateForgotPassword,
            () => !IsResettingPassword));

        /// <summary>
        /// Needs no validation, so it is a plain MvxCommand. A false answer from the create-account
        /// screen is ignored and nothing is returned; only true is passed on as this view model's
        /// result.
        /// </summary>
        public ICommand CreateAccountCommand => _createAccountCommand ?? (_createAccountCommand = new MvxCommand(() =>
            {
                ShowSubViewModel<CreateAccountViewModel, bool>(new CreateAccountViewModel.NavigationParameters(), successful =>
                {
                    if (successful)
                        ReturnResult(true);
                });
            }));

        private CommandValidationResult ValidateLogin()
        {
            CurrentCommand = LoginCommand;

            // An invalid e-mail fails here first with code 1, so a form with both fields wrong
            // reports only the e-mail.
            if (!Email.IsValidEmailAddress())
                return CommandValidationLocalizedFailure("Login_Validation_ErrorMessage_Email", EmailError);

            if (string.IsNullOrWhiteSpace(Password))
                return CommandValidationLocalizedFailure("Login_Validation_ErrorMessage_Password", PasswordError);

            return CommandValidationResult.Success();
        }

        private CommandValidationResult ValidateForgotPassword()
        {
            CurrentCommand = ForgotPasswordCommand;

            if (!Email.IsValidEmailAddress())
                return CommandValidationLocalizedFailure("Login_Validation_ErrorMessage_Email", EmailError);

            return CommandValidationResult.Success();
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = base.GetLoadingIndicatorBindings();
            // Pairs the reset flag with its localized text, on top of whatever bindings the base
            // returns.
            bindings.Add(vm => ((LoginViewModel)vm).IsResettingPassword, Language.GetText("Login_LoadingIndicator_ResettingPassword"));
            return bindings;
        }

        public class NavigationParameters : SubViewModelParametersBase
        {
            /// <summary>
            /// Leaves Title null; only the two-argument form applies the localized fallback.
            /// </summary>
            public NavigationParameters()
            {
            }

            public NavigationParameters(string title, IMvxLanguageBinder language)
            {
                // A blank title falls back to the localized login title, as in
                // ExternalLoginViewModel.
                Title = !string.IsNullOrWhiteSpace(title) ? title : language.GetText("Login_Title");
            }

            public string Title { get; set; }
        }
    }
}
