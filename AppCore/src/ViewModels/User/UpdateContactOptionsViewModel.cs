/*
 * Loads the signed-in user's contact preferences and saves them back. Init fetches the options on
 * a background task through SafeOperation. It keeps the follow-up and upsell flags in private
 * fields, while OptIn and EmailReceipts are bindable properties. The update command sends all four
 * values in one call and cannot run while IsUpdatingDetails is true. On success it logs an event
 * and shows an info message whose action closes the view, and GetLoadingIndicatorBindings ties
 * IsUpdatingDetails to a loading text.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
    [UserRequired]
    public class UpdateContactOptionsViewModel : ViewModelBase
    {
        #region Fields
        
        /// <summary>
        /// These two flags have no public property, so the user cannot change them here. They are
        /// read in Init and sent back unchanged on update, which keeps a save from resetting them.
        /// </summary>
        private bool _followUps;
        private bool _upsell;
        private readonly IUserService _userService;
        #endregion

        #region Constructor

        public UpdateContactOptionsViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration,
            IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _userService = userService;
        }

        public async Task Init()
        {
            await SafeOperation(Task.Run(async () =>
            {
                ContactOptions options = await UserService.GetContactOptions();
                // The private flags are assigned directly with no change notification, while OptIn
                // and EmailReceipts go through their setters so bound views are told of the new
                // values.
                _followUps = options.FollowUps;
                _upsell = options.Upsell;
                OptIn = options.OptIn;
                EmailReceipts = options.EmailReceipts;
            }), 
            errorHandler: InitResultError, onSuccess: InitResultSuccess);
        }

        #endregion

        #region Properties

        /// <summary>
        /// True for either ExternalAuth or NativeAuth, and GetUserProviderType may be called twice
        /// to decide.
        /// </summary>
        public bool SupportsOnlyThirdPartyAuthentication => _userService.GetUserProviderType() == LoginProviderType.ExternalAuth || _userService.GetUserProviderType() == LoginProviderType.NativeAuth;
        
        public bool OptIn
        {
            get => _optIn;
            set
            {
                _optIn = value;
                RaisePropertyChanged(() => OptIn);
            }
        }

        public bool EmailReceipts
        {
            get => _emailReceipts;
            set
            {
                _emailReceipts = value;
                RaisePropertyChanged(() => EmailReceipts);
            }
        }

        public bool IsUpdatingDetails
        {
            get
            {
                return _isUpdatingDetails;
            }
            set
            {
                _isUpdatingDetails = value;
                RaisePropertyChanged(() => IsUpdatingDetails);
            }
        }

        /// <summary>
        /// The command is built on first access and cached, so every binding gets the same instance
        /// and its can-execute check on IsUpdatingDetails.
        /// </summary>
        public ICommand UpdateOptionsCommand => _updateContactOptionsCommand
            ?? (_updateContactOptionsCommand = new MvxCommand(
                    async () =>
                    {
                        // Runs only when the update succeeds. It logs the event and returns an
                        // info result whose follow-up action closes this view model.
                        Func<OperationResult> successCallback = () =>
                        {
                            LogEvent("User", "Update", "ContactOptions");

                            return OperationResult.ShowInfo(Language.GetText("UpdateContactOptions_UpdateOptionsCommand_ReportInfo"),
                                () => Close(this));
                        };

                        // The argument order is OptIn, follow-ups, upsell, EmailReceipts, and the
                        // expression naming IsUpdatingDetails is handed to SafeOperation with the
                        // call.
                        await SafeOperation(UserService.UpdateContactOptions(OptIn, _followUps, _upsell, EmailReceipts),
                                            () => IsUpdatingDetails, 
                                            onSuccess: successCallback);
                    }
                    ,
                    () => !IsUpdatingDetails));

        private ICommand _updateContactOptionsCommand;
        private bool _optIn;
        private bool _emailReceipts;
        private bool _isUpdatingDetails;

        #endregion

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            LoadingIndicatorBindings bindings = new LoadingIndicatorBindings();

            // The binding lambda receives the view model as a general type, so it is cast to read
            // IsUpdatingDetails.
            bindings.Add(vm => ((UpdateContactOptionsViewModel)vm).IsUpdatingDetails, Language.GetText("UpdateContactOptions_LoadingIndicator_UpdatingDetails"));

            return bindings;
        }
    }
}
