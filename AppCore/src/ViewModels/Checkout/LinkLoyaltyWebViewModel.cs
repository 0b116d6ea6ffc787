/*
 * Web step that links a loyalty membership. Init takes the site address, title and JavaScript
 * switch from the navigation parameters. When the view reports that the site's flow has ended,
 * LinkCompletedCommand reloads the loyalty schemes from the basket service under the
 * IsLoadingSchemes flag. On success it returns them to the view model that showed this screen. The
 * command is disabled while the schemes are loading.
 */
using System.Collections.Generic;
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

namespace AppCore.ViewModels.Checkout
{
    /// <summary>
    /// Shows the external loyalty site where the user links a membership. When the site's flow
    /// ends, the basket's loyalty schemes are reloaded and returned to the caller.
    /// </summary>
    [DoesNotRequireLoading]
    public class LinkLoyaltyWebViewModel : ViewModelBase, IReturn<IList<LoyaltyScheme>>
    {
        private bool _isLoadingSchemes;
        private ICommand _linkCompletedCommand;

        public LinkLoyaltyWebViewModel(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        public string Url { get; private set; }

        public string Title { get; private set; }

        public bool EnableJavaScript { get; private set; }

        public bool IsLoadingSchemes
        {
            get => _isLoadingSchemes;
            set
            {
                _isLoadingSchemes = value;
                RaisePropertyChanged(() => IsLoadingSchemes);
            }
        }

        public void Init(NavigationParameters parameters)
        {
            // Sets up the sub view model from the base parameters before the page values are
            // copied.
            InitSubViewModel(parameters);
            Url = parameters.Url;
            Title = parameters.Title;
            EnableJavaScript = parameters.EnableJavaScript;
        }

        /// <summary>
        /// Run by the view when the loyalty site's flow has ended.
        /// </summary>
        public ICommand LinkCompletedCommand => _linkCompletedCommand ?? (_linkCompletedCommand = new MvxCommand(async () =>
        {
            // Declared outside LoadSchemes so the success callback can read what it stored; it
            // stays null until the call completes.
            IList<LoyaltyScheme> schemes = null;

            // Wraps the fetch in a Task without a result, which is the form SafeOperation is
            // given.
            async Task LoadSchemes()
            {
                schemes = await BasketService.GetLoyaltySchemes();
            }

            await SafeOperation(LoadSchemes(), () => IsLoadingSchemes, onSuccess: () =>
            {
                // Runs from the success callback, after LoadSchemes has stored the list.
                ReturnResult(schemes);
                return OperationResult.NoMessage();
            });
        }, () => !IsLoadingSchemes));

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            bindings.Add(vm => ((LinkLoyaltyWebViewModel)vm).IsLoadingSchemes, Language.GetText("LinkLoyaltyWeb_LoadingIndicator_LoadingSchemes"));
            return bindings;
        }

        /// <summary>
        /// The parameterless constructor and settable properties let these values travel as
        /// navigation parameters; callers use the other constructor.
        /// </summary>
        public class NavigationParameters : SubViewModelParametersBase
        {
            public string Url { get; set; }
            public string Title { get; set; }
            public bool EnableJavaScript { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string url, string title, bool enableJavaScript)
            {
                Url = url;
                Title = title;
                EnableJavaScript = enableJavaScript;
            }
        }
    }
}
