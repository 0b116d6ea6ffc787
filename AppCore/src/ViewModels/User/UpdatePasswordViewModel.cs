/*
 * Collects the current, new and confirmed passwords, checks them in a fixed order and, once they
 * pass, sends the change through UserService.UpdatePassword inside SafeOperation. On success the
 * stored user is cleared, the user acknowledges a dialog, and a login prompt opens. Only a
 * completed login leads on to clearing the navigation stack and showing the home view.
 * IsUpdatingPassword ties together the command's enable check, the flag handed to SafeOperation
 * and the loading indicator.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.User
{
    [UserRequired]
    [DoesNotRequireLoading]
    public class UpdatePasswordViewModel : ViewModelBase
    {
        /// <summary>
        /// Field indices returned with each validation failure to name the offending input: 0 for
        /// current, 1 for new and 2 for confirmation.
        /// </summary>
        public const int CurrentPasswordError = 0;

        public const int NewPasswordError = 1;

        public const int ConfirmPasswordError = 2;

        private readonly IDialogInputService _inputService;

        private string _currentPassword;
        
        private string _newPassword;
        
        private string _confirmNewPassword;

        private bool _isUpdatingPassword;

        /// <summary>
        /// Created lazily and cached. ValidateForm reads the property back, so both refer to this
        /// one instance.
        /// </summary>
        private ICommand _updatePasswordCommand;
        
        #region Constructors
        public UpdatePasswordViewModel(IMvxMessenger messenger, IBasketService basketService, 
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine,
            IDialogInputService inputService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _inputService = inputService;
        }
        #endregion
     
        #region Properties
        public string CurrentPassword
        {
            get { return _currentPassword; }
            set
            {
                _currentPassword = value;
                RaisePropertyChanged(() => CurrentPassword);
            }
        }

        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                _newPassword = value;
                RaisePropertyChanged(() => NewPassword);
            }
        }

        public string ConfirmNewPassword
        {
            get { return _confirmNewPassword; }
            set
            {
                _confirmNewPassword = value;
                RaisePropertyChanged(() => ConfirmNewPassword);
            }
        }

        public bool IsUpdatingPassword
        {
            get { return _isUpdatingPassword; }
            set
            {
                _isUpdatingPassword = value; 
                RaisePropertyChanged(() => IsUpdatingPassword);
            }
        }
        #endregion
        
        #region Commands
        public ICommand UpdatePasswordCommand
        {
            get
            {
                return _updatePasswordCommand ?? (_updatePasswordCommand = ValidatedCommand(async () =>
                {
                    // Awaiting the dialog inside this callback keeps the login prompt from opening
                    // until the user taps the single OK button.
                    Func<Task<OperationResult>> successCallback = async () =>
                    {
                        LogEvent("User", "Update", "Password");

                        // The user is cleared before the login prompt appears. The prompt's
                        // callback then decides on navigation by checking
                        // StateManager.IsUserLoggedIn.
                        UserService.ClearUser();

                        await _inputService.GetChoiceAsync(new DialogParameters
                        {
                            Title = string.Empty,
                            Message = Language.GetText("UpdatePassword_UpdatePasswordCommand_ReportInfo"),
                            PositiveButton = Language.GetText("DefaultDialogOKText")
                        });

                        ShowLoginSubViewModel(successful =>
                        {
                            // If they succeeded in a new login, then clear the stack and go back to the Home page,
                            // since this page clears the user and thus is no longer valid (we stay on this page when
                            // user cancels login after clearing user).
                            if (!StateManager.IsUserLoggedIn)
                                return;

                            ClearStackAndShowViewModel(typeof(HomeViewModel));
                        });
                        return OperationResult.NoMessage(); // don't close this view - most likely will have already moved on to home view
                    };

                    // Only the current and new passwords are sent; ConfirmNewPassword is used
                    // solely in validation.
                    await SafeOperation(UserService.UpdatePassword(CurrentPassword, NewPassword), 
                                        () => IsUpdatingPassword,
                                        false, null, null, successCallback);
                }, ValidateForm, () => !IsUpdatingPassword));
            }
        }

        private CommandValidationResult ValidateForm()
        {
            // Assigned before any check, so it is set on success and on failure alike; the getter
            // returns the cached command.
            CurrentCommand = UpdatePasswordCommand;

            // Checks run in order and the first failure wins. With an empty current password and
            // mismatched new ones, only CurrentPasswordError is reported.
            if (!CurrentPassword.IsValidPassword())
                return CommandValidationLocalizedFailure("UpdatePassword_Validation_ErrorMessage_EmptyCurrentPassword", CurrentPasswordError);

            if (!NewPassword.IsValidPassword())
                return CommandValidationLocalizedFailure("UpdatePassword_Validation_ErrorMessage_MinimumPasswordCharacter", NewPasswordError);

            // Only emptiness is tested here. A whitespace-only confirmation such as "   " fails
            // with ConfirmPasswordError, while any other text falls through to the match test.
            if (string.IsNullOrWhiteSpace(ConfirmNewPassword))
                return CommandValidationLocalizedFailure("UpdatePassword_Validation_ErrorMessage_ConfirmPassword", ConfirmPasswordError);

            // Plain string equality, so case matters: "Secret1" and "secret1" fail. The failure
            // points at NewPasswordError, not ConfirmPasswordError.
            if (NewPassword != ConfirmNewPassword)
                return CommandValidationLocalizedFailure("UpdatePassword_Validation_ErrorMessage_PasswordNotMatch", NewPasswordError);

            return CommandValidationResult.Success();
        }
        #endregion

        #region Progress
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // The cast lets the binding read IsUpdatingPassword, paired with the localized
            // updating-password text.
            bindings.Add(vm => ((UpdatePasswordViewModel)vm).IsUpdatingPassword, Language.GetText("UpdatePassword_LoadingIndicator_UpdatingPassword"));
            return bindings;
        }
        #endregion
    }
}
