using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using AppCore.Configuration;
using MibeRex.Entities;
using Environment = AppCore.Configuration.Environment;

namespace AppCoreUI.Droid.Configuration
{
    /// <summary>
    /// What a white-label app does not set itself: the environment, the version and the device id
    /// come from the device; the menus are built once, on first read, from the app's lists.
    /// </summary>
    public abstract class AppConfigBase : IAppConfiguration
    {
        /// <summary>
        /// On a device this comes from the app's environment file; unset means Live.
        /// </summary>
        private const string EnvironmentVariable = "APP_ENVIRONMENT";

        private const string DeviceIdFileName = "device_id";

        private readonly Context _context;
        private IList<IMenuItem> _mainMenuItems;
        private IList<IMenuItem> _homeMenuItems;
        private string _deviceId;

        protected AppConfigBase(Context context)
        {
            _context = context;

            var environment = System.Environment.GetEnvironmentVariable(EnvironmentVariable);
            CurrentEnvironment = string.IsNullOrEmpty(environment) ? Environment.Live : (Environment)Enum.Parse(typeof(Environment), environment, true);
        }

        public Environment CurrentEnvironment { get; }

        public string ApplicationVersion => GetType().Assembly.GetName().Version.ToString();

        public string DeviceId => _deviceId ?? (_deviceId = ReadDeviceId());

        public IList<IMenuItem> MainMenuItems => _mainMenuItems ?? (_mainMenuItems = CreateMainMenu());

        public IList<IMenuItem> HomeMenuItems => _homeMenuItems ?? (_homeMenuItems = CreateHomeMenu());

        public abstract EnvironmentKeys Keys { get; }
        public abstract string ApplicationName { get; }
        public abstract string StoreNamePrefix { get; }
        public abstract List<AuthenticationProvider> AuthenticationProviders { get; }
        public abstract LevelUpConfiguration LevelUpConfiguration { get; }
        public abstract bool PrimarilyOrderingEnabled { get; }
        public abstract string FeedbackUrl { get; }
        public abstract string ExternalLoyaltySiteUrl { get; }
        public abstract string AccountUrl { get; }
        public abstract bool DisableContactPreferences { get; }
        public abstract bool ShowLegend { get; }
        public abstract bool SupportsOffersInbox { get; }
        public abstract bool SupportsQRCode { get; }
        public abstract string OnDemandUrl { get; }
        public abstract string VersionLabel { get; }
        public abstract string UrlScheme { get; }
        public abstract string CurbsideToken { get; }
        public abstract string CurbsideAccountName { get; }
        public abstract string AppLinks { get; }
        public abstract List<DeliveryMode> CurbsideSupportedHandoffModes { get; }
        public abstract CurbsideTrackingProvider CurbsideTrackingProvider { get; }
        public abstract string FBApplicationId { get; }
        public abstract string FBApplicationDisplayName { get; }
        public abstract bool ForceWebViewLogin { get; }
        public abstract bool DisplayRewardPoints { get; }
        public abstract string DisplayGroupStyle { get; }

        public abstract bool EnableFirebaseAnalytics { get; }

        /// <summary>
        /// Tags added to every stored error.
        /// </summary>
        public abstract IList<string> GetErrorTags();

        protected abstract IList<IMenuItem> CreateMainMenu();

        protected abstract IList<IMenuItem> CreateHomeMenu();

        /// <summary>
        /// Made once and kept in the app's data folder, so the id stays the same from start to
        /// start, as the device's own would.
        /// </summary>
        private string ReadDeviceId()
        {
            var path = Path.Combine(_context.FilesDir, DeviceIdFileName);
            if (!File.Exists(path))
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            return File.ReadAllText(path);
        }
    }
}
