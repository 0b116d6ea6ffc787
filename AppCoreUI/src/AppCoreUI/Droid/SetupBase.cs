using System.IO;
using Android.Content;
using AppCore;
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Instrumentation;
using AppCore.Instrumentation.Diagnostics;
using AppCore.Logging;
using AppCore.Network;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCoreUI.Droid.Configuration;
using AppCoreUI.Droid.Services;
using AppCoreUI.Droid.Views;
using AppCoreUI.Shared;
using MibeRex;
using MonkeyCache;
using MonkeyCache.FileStore;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Localization;
using MvvmCross.Platform;
using MvvmCross.Plugins.Location;

namespace AppCoreUI.Droid
{
    /// <summary>
    /// Registers what App and the view models resolve and nothing else registers: the white-label
    /// configuration, the ordering API client, storage, text, permissions, location and the
    /// platform services.
    /// </summary>
    public abstract class SetupBase : MvxAndroidSetup
    {
        /// <summary>
        /// The cache's folder in the app's data folder.
        /// </summary>
        private const string CacheFolderName = "MonkeyCacheFS";

        /// <summary>
        /// The namespace and type keys the text provider files the language file under.
        /// </summary>
        private const string TextNamespaceKey = "Olo";
        private const string TextTypeKey = "Language";

        private AppConfigBase _configuration;
        private App _app;

        protected SetupBase(Context applicationContext) : base(applicationContext)
        {
        }

        protected abstract AppConfigBase GetConfiguration();

        protected override MvxApplication CreateApp()
        {
            return _app = new App();
        }

        protected override MvxAndroidViewPresenter CreateViewPresenter()
        {
            var presenter = new Presenter();
            presenter.ViewModelShown += OnViewModelShown;
            Mvx.RegisterSingleton<IPresenter>(presenter);
            Mvx.RegisterSingleton(new MainMenuDrawer(presenter));
            return presenter;
        }

        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();

            _configuration = GetConfiguration();
            Mvx.RegisterSingleton<IAppConfiguration>(_configuration);
            Mvx.RegisterSingleton(ApplicationContext);

            Mvx.RegisterSingleton<IStackTraceProvider>(new StackTraceProvider());
            Mvx.RegisterSingleton<IHttpMessageHandler>(new DroidHttpMessageHandler());
            Mvx.RegisterSingleton<IErrorStore>(new ErrorStore(ApplicationContext, _configuration.GetErrorTags()));
            Mvx.RegisterSingleton<IBarrel>(Barrel.Create(Path.Combine(ApplicationContext.FilesDir, CacheFolderName)));
            Mvx.LazyConstructAndRegisterSingleton<IKeyValueStore, KeyValueStore>();
            Mvx.RegisterSingleton<IMvxLanguageBinder>(new MvxLanguageBinder(TextNamespaceKey, TextTypeKey));
            Mvx.LazyConstructAndRegisterSingleton<IConnectivity, OloConnectivity>();

            var analyticsDispatcher = new AnalyticsDispatcher();
            analyticsDispatcher.AddAnalayticsEngine(new AppCenterEngine());
            Mvx.RegisterSingleton<IAnalyticsDispatcher>(analyticsDispatcher);

            Mvx.LazyConstructAndRegisterSingleton<IAlertDialogService, AlertDialogService>();
            Mvx.LazyConstructAndRegisterSingleton<IDialogInputService, DialogInputService>();
            // Per resolve, because each view model disposes its own.
            Mvx.RegisterType<IAccessibilityManager, DroidAccessibilityManager>();
            Mvx.LazyConstructAndRegisterSingleton<IPlatformPermissionsService, PlatformPermissionsService>();
            Mvx.LazyConstructAndRegisterSingleton<IGeocoder, DroidGeocoder>();
            Mvx.LazyConstructAndRegisterSingleton<ILoadingIndicatorDisplay, LoadingIndicatorDisplay>();
            Mvx.LazyConstructAndRegisterSingleton<IFeedbackDataProvider, FeedbackDataProvider>();
            Mvx.LazyConstructAndRegisterSingleton<IMetricService, MetricService>();

            // Android can say when to explain a permission before asking again; locations are
            // tracked only while the app is in front.
            var permissionsService = new PermissionsService(
                Mvx.Resolve<IKeyValueStore>(),
                Mvx.Resolve<IPlatformPermissionsService>(),
                Mvx.Resolve<IDialogInputService>(),
                Mvx.Resolve<IMvxLanguageBinder>(),
                analyticsDispatcher,
                true);
            Mvx.RegisterSingleton<IPermissionsService>(permissionsService);
            Mvx.RegisterSingleton<ILocationService>(new LocationService(Mvx.Resolve<IMvxLocationWatcher>(), permissionsService, false));
        }

        /// <summary>
        /// The API client goes through the instrumented handler, which App.Initialize registers.
        /// </summary>
        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();

            Mvx.RegisterSingleton(MellaniaClient.CreateJsonClient(
                _configuration.Keys.OloApiKey,
                _configuration.GetBaseUrl(),
                _configuration.ApplicationName,
                _configuration.ApplicationVersion,
                _configuration.DeviceId,
                Mvx.Resolve<InstrumentedHttpClientHandler>(),
                Mvx.IocConstruct<NetworkCircuitBreaker>()));

            _app.OnPlatformInitialized();
        }

        /// <summary>
        /// What each screen's view does when it comes to the front: it binds the loading indicator
        /// when the display asks for that, and resumes its view model.
        /// </summary>
        private static void OnViewModelShown(IMvxViewModel viewModel)
        {
            if (!(viewModel is ViewModelBase viewModelBase))
                return;

            if (Mvx.Resolve<ILoadingIndicatorDisplay>().AutoBindLoading)
                viewModelBase.BindLoadingIndicator();
            viewModelBase.OnResume();
        }
    }
}
