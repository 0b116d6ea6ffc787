/*
 * Sets up the login screen for an external authentication provider. The caller builds
 * NavigationParameters with a provider and an optional title. Init copies these into the view
 * model, then loads the provider's auth data under SafeOperation. SafeOperation sends the outcome
 * to the shared init success or error handlers.
 */
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.ViewModels.Base;
using MvvmCross.Localization;
using MvvmCross.Plugins.Messenger;
using System;
using System.Threading.Tasks;

namespace AppCore.ViewModels.User
{
    public class ExternalLoginViewModel : LoginViewModelBase, IReturn<bool>
    {
        private readonly IAppConfiguration _configuration;

        public ExternalLoginViewModel(IMvxMessenger messenger,
                            Services.IBasketService basketService,
                            IAppConfiguration configuration,
                            Services.IUserService userService,
                            ILogger logger,
                            IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _configuration = configuration;
        }

        private AuthenticationProvider _authProvider;
        public string Title { get; private set; }
        /// <summary>
        /// Reads the configuration on every access, so it always reflects the current setting
        /// rather than a value captured at construction.
        /// </summary>
        public bool ForceWebView => _configuration.ForceWebViewLogin;

        public async Task Init(NavigationParameters parameters)
        {
            InitSubViewModel(parameters);
            ExternalLoginInProcess = false;
            Title = parameters.Title;
            _authProvider = parameters.Provider;

            // SetExternalAuthData is called here, so its task is already running when
            // SafeOperation receives it; _authProvider must be assigned before this line.
            await SafeOperation(SetExternalAuthData(_authProvider), 
                            errorHandler: InitResultError, 
                            onSuccess: InitResultSuccess);
        }

        public class NavigationParameters : SubViewModelParametersBase
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(AuthenticationProvider provider, IMvxLanguageBinder language, string title = null)
            {
                Provider = provider;
                // A null, empty or whitespace title falls back to the localized Login_Title text.
                // language is only read in that fallback branch.
                Title = !string.IsNullOrWhiteSpace(title) ? title : language.GetText("Login_Title");
            }

            public AuthenticationProvider Provider { get; set; }
            public string Title { get; set; }
        }
    }
}
