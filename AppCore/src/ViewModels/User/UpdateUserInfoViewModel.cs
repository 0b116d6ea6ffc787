/*
 * Edits the signed-in user's first name, last name and email address, then sends them through
 * UserService.UpdateUserInfo inside SafeOperation. Init seeds the three fields from CurrentUser,
 * the view edits them, and the command validates them before sending. On success it logs the event
 * and returns an info result that carries a callback closing this view. IsUpdatingInfo is the
 * shared busy flag: it is read by the command's enable check, passed to SafeOperation and bound to
 * the loading indicator.
 */
using System;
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
    [DoesNotRequireLoading]
    [UserRequired]
    public class UpdateUserInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Field indices returned with validation failures: 0 for first name, 1 for last name and 2
        /// for email.
        /// </summary>
        public const int FirstNameError = 0;
        
        public const int LastNameError = 1;
        
        public const int EmailError = 2;
        
        private string _firstName;

        private string _lastName;
        
        private string _emailAddress;
        
        private bool _isUpdatingInfo;

        /// <summary>
        /// Created on the first read of UpdateInfoCommand and cached; ValidateForm reads it back
        /// through the property.
        /// </summary>
        private ICommand _updateInfoCommand;
        
        #region Constructors
        public UpdateUserInfoViewModel(IMvxMessenger messenger, IBasketService basketService, 
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }
        #endregion
     
        #region Properties
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                RaisePropertyChanged(() => LastName);
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                _emailAddress = value; 
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        public bool IsUpdatingInfo
        {
            get { return _isUpdatingInfo; }
            set
            {
                _isUpdatingInfo = value; 
                RaisePropertyChanged(() => IsUpdatingInfo);
            }
        }
        #endregion
        
        #region Initialization
        public void Init()
        {
            // Just pull the info from the persisted user.
            FirstName = CurrentUser.FirstName;
            // Each field is set through its property, so each one raises its change notice for the
            // bound view.
            LastName = CurrentUser.LastName;
            EmailAddress = CurrentUser.EmailAddress;
        }
        #endregion
     
        #region Commands
        public ICommand UpdateInfoCommand
        {
            get
            {
                return _updateInfoCommand ?? (_updateInfoCommand = ValidatedCommand(async () =>
                {
                    Func<OperationResult> successCallback = () =>
                    {
                        LogEvent("User", "Update", "Info");
                        // Close(this) is passed as the action of the info result rather than
                        // called here, so closing is tied to that result.
                        return OperationResult.ShowInfo(Language.GetText("UpdateUserInfo_UpdateInfoCommand_ReportInfo"), () => Close(this));
                    };

                    // Sends the three current field values, which validation has already checked.
                    await SafeOperation(UserService.UpdateUserInfo(FirstName, LastName, EmailAddress), 
                            operationFlag: () => IsUpdatingInfo,
                            onSuccess: successCallback);     
                }, ValidateForm, () => !IsUpdatingInfo));
            }
        }

        private CommandValidationResult ValidateForm()
        {
            // Assigned before any check, on success and failure alike.
            CurrentCommand = UpdateInfoCommand;

            // The email is checked first, so a bad email with blank names reports only EmailError.
            if (!EmailAddress.IsValidEmailAddress())
                return CommandValidationLocalizedFailure("UpdateUserInfo_Validation_ErrorMessage_EmailAddress", EmailError);

            // Names only need some non-whitespace text: "" or " " fails, while "A" passes.
            if (string.IsNullOrWhiteSpace(FirstName))
                return CommandValidationLocalizedFailure("UpdateUserInfo_Validation_ErrorMessage_FirstName", FirstNameError);

            if (string.IsNullOrWhiteSpace(LastName))
                return CommandValidationLocalizedFailure("UpdateUserInfo_Validation_ErrorMessage_LastName", LastNameError);
            
            return CommandValidationResult.Success();
        }
        #endregion

        #region Progress
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // The cast lets the binding read IsUpdatingInfo, paired with the localized
            // updating-info text.
            bindings.Add(vm => ((UpdateUserInfoViewModel)vm).IsUpdatingInfo, Language.GetText("UpdateUserInfo_LoadingIndicator_UpdatingInfo"));
            return bindings;
        }
        #endregion
    }
}
