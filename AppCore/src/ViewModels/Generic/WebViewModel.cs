using System;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.Generic
{
    /// <summary>
    /// Shows a web address in the platform's web view. A "local://" address names a page bundled
    /// with the app; its text is read through the resource loader into LocalContent.
    /// </summary>
    [DoesNotRequireLoading]
    public class WebViewModel : ViewModelBase
    {
        private const string LocalScheme = "local://";

        private readonly IMvxResourceLoader _resourceLoader;

        public WebViewModel(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine,
            IMvxResourceLoader resourceLoader)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _resourceLoader = resourceLoader;
        }

        public string Url { get; private set; }

        public string Title { get; private set; }

        public bool EnableJavaScript { get; private set; }

        /// <summary>
        /// The text of a bundled page; null for a web address.
        /// </summary>
        public string LocalContent { get; private set; }

        public void Init(NavigationParameters parameters)
        {
            Url = parameters.Url;
            Title = parameters.Title;
            EnableJavaScript = parameters.EnableJavaScript;

            // Bundled pages sit at the root of the app's assets, so the path is the rest of the
            // address.
            if (Url.StartsWith(LocalScheme, StringComparison.OrdinalIgnoreCase))
                LocalContent = _resourceLoader.GetTextResource(Url.Substring(LocalScheme.Length));
        }

        public class NavigationParameters
        {
            public string Url { get; set; }
            public string Title { get; set; }

            /// <summary>
            /// Set for pages that only work with script, such as one reading an access token from
            /// the address fragment.
            /// </summary>
            public bool EnableJavaScript { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string url, string title, bool enableJavaScript = false)
            {
                Url = url;
                Title = title;
                EnableJavaScript = enableJavaScript;
            }
        }
    }
}
