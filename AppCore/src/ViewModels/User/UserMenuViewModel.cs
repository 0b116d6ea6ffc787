/*
 * Backs the signed-in user's account menu with a logout command and commands that open screens for
 * profile, contact options, password and licenses. The login provider type and whether an account
 * URL is configured decide which profile-update screen opens. Logout passes the IsLoggingOut flag
 * to the base class's SafeOperation, and the loading-indicator bindings show a logging-out message
 * tied to that flag. Each command property builds a new command on every read.
 */
using System;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Generic;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
 
namespace AppCore.ViewModels.User
{
    [DoesNotRequireLoading]
    [UserRequired]
    public class UserMenuViewModel : ViewModelBase
    {
        private readonly IUserService _userService;

        public UserMenuViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _userService = userService;
        }

        private bool _isLoggingOut;
        public bool IsLoggingOut
        {
            get => _isLoggingOut;
            set
            {
                _isLoggingOut = value;
                // Raising the change lets bindings, including the logging-out loading indicator,
                // see the new value.
                RaisePropertyChanged(() => IsLoggingOut);
            }
        }

        /// <summary>
        /// True for external auth with an account URL, or for the Olo provider; other provider
        /// types give false.
        /// </summary>
        public bool ShouldUpdateUserInfo => SupportsExternalUpdate || UserService.GetUserProviderType() == LoginProviderType.Olo;

        /// <summary>
        /// Both parts must hold: external auth with a null or empty AccountUrl gives false, so
        /// UpdateUserInfoCommand opens the in-app update screen instead.
        /// </summary>
        public bool SupportsExternalUpdate => UserService.GetUserProviderType() == LoginProviderType.ExternalAuth 
                                              && !string.IsNullOrEmpty(Configuration.AccountUrl);

        public bool SupportsOnlyThirdPartyAuthentication => _userService.GetUserProviderType() == LoginProviderType.ExternalAuth || _userService.GetUserProviderType() == LoginProviderType.NativeAuth;

        public ICommand LogoutCommand => new MvxCommand(async () =>
        {
            OperationResult successCallback()
            {
                // Closes this menu once logout succeeds; the empty result adds no message.
                Close(this);
                return OperationResult.NoMessage();
            }
            
            await SafeOperation(_userService.Logout(), () => IsLoggingOut, onSuccess: successCallback);
        }, () => !IsLoggingOut);

        public ICommand UpdateUserInfoCommand => new MvxCommand(() =>
        {
            // For example, external auth with an account URL opens that URL in a web view, while
            // Olo opens UpdateUserInfoViewModel.
            if (SupportsExternalUpdate)
                ShowViewModel<WebViewModel>(new WebViewModel.NavigationParameters(Configuration.AccountUrl, Language.GetText("UserMenu_Webview_AccountTitle")));
            else
                ShowViewModel<UpdateUserInfoViewModel>();
        });

        public ICommand UpdateContactOptionsCommand => new MvxCommand(() => ShowViewModel<UpdateContactOptionsViewModel>());

        public ICommand UpdatePasswordCommand => new MvxCommand(() => ShowViewModel<UpdatePasswordViewModel>());

        public ICommand ViewLicensesCommand => new MvxCommand(() => ShowViewModel<WebViewModel>(new WebViewModel.NavigationParameters("local://Licenses.html", Language.GetText("UserMenu_Webview_LicensesTitle"))));

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // The cast assumes these bindings are only evaluated against this view model type.
            bindings.Add(vm => ((UserMenuViewModel)vm).IsLoggingOut, Language.GetText("UserMenu_LoadingIndicator_LoggingOut"));
            return bindings;
        }
    }
}
