/*
 * Supplies app-specific values for the overridable settings of AppConfigBase: name, store prefix,
 * menus, authentication, feature flags, curbside and loyalty options, and build labels. Many
 * string settings are left empty. Keys and the loyalty configuration are created lazily, once per
 * instance. The menu methods and the list-valued properties build a new list on each call or read.
 */
using AppCore.ViewModels.Feedback;
using AppCoreUI.Droid.Configuration;
using System.Collections.Generic;
using AppCore.Configuration;
using Android.Content;
using MibeRex.Entities;
using System;

namespace WhiteLabelApp
{
    public class AppConfiguration : AppConfigBase
    {
        /// <summary>
        /// Created on the first read of Keys and then reused for this instance; the key string is
        /// passed exactly as written.
        /// </summary>
        private readonly Lazy<EnvironmentKeys> _keys = new Lazy<EnvironmentKeys>(() =>
        {
            return new EnvironmentKeys("YOUR_API_KEY");
        });

        /// <summary>
        /// Built on the first read of LevelUpConfiguration with three empty strings and a true
        /// flag, then reused.
        /// </summary>
        private readonly Lazy<LevelUpConfiguration> _levelUpConfig = new Lazy<LevelUpConfiguration>(() =>
        {
            return new LevelUpConfiguration("", "", "", true);
        });

        public AppConfiguration(Context context)
            : base(context)
        {
        }

        public override string ApplicationName => "QualeVel";

        public override string StoreNamePrefix => "Sample Cafe";

        public override string FBApplicationId => "";

        public override string FBApplicationDisplayName => "";

        public override bool ForceWebViewLogin => false;

        protected override IList<IMenuItem> CreateMainMenu()
        {
            return new List<IMenuItem>
            {
                new StartOrderMenuItem("Find Locations", "menu_search.png", OrderMode.OrderAhead),
                new StandardMenuItem("Feedback", "menu_feedback.png", typeof (FeedbackTargetViewModel)),
                new SubMenuItem("Privacy & Agreements", "menu_info.png", new List<IMenuItem>()
                {
                            new WebViewMenuItem ("User Agreement", "", "https://samplecafe.example/user-agreement?restrictedFlow=true")
                            ,new WebViewMenuItem ("Privacy Policy", "", "https://samplecafe.example/privacy-policy?restrictedFlow=true" )
                            ,new WebViewMenuItem("Online Tracking Opt Out Guide", "", "https://vendor.example/on-line-tracking-opt-out-guide/")
                            ,new WebViewMenuItem("Open Source Licenses", "", "local://LicenseInfo.txt" ),
                }),
            };
        }

        /// <summary>
        /// Two entries share the recent-orders title and icon but use different item types:
        /// RecentOrdersMenuItem and ViewMostRecentGuestOrderMenuItem.
        /// </summary>
        protected override IList<IMenuItem> CreateHomeMenu()
        {
            return new List<IMenuItem>
            {
                new StartOrderMenuItem("Start new order","menu_startorder.png", OrderMode.OrderAhead),
                new RecentOrdersMenuItem ("Your recent orders", "menu_recentorders.png"),
                new ViewMostRecentGuestOrderMenuItem("Your recent orders","menu_recentorders.png"),
                new FavoritesMenuItem("Your favorites","menu_favorites.png"),
            };
        }

        /// <summary>
        /// The tags carry the app name, release number and commit, matching the values shown in
        /// VersionLabel.
        /// </summary>
        public override IList<string> GetErrorTags()
        {
            return new List<string> { "app:QualeVel", "release:57", "commit:cc40ab10e" };
        }

        /// <summary>
        /// Olo is the only authentication provider, and a new list is returned on each read.
        /// </summary>
        public override List<AuthenticationProvider> AuthenticationProviders => new List<AuthenticationProvider>{ AuthenticationProvider.Olo };

        public override LevelUpConfiguration LevelUpConfiguration => _levelUpConfig.Value;

        public override bool PrimarilyOrderingEnabled => true;

        public override string FeedbackUrl => "";

        public override string ExternalLoyaltySiteUrl => "";

        public override string UrlScheme => "qualevel";

        public override string AccountUrl => "";

        public override bool DisableContactPreferences => false;

        public override bool ShowLegend => true;

        public override bool SupportsOffersInbox => false;

        public override bool SupportsQRCode => false;

        public override EnvironmentKeys Keys => _keys.Value;

        /// <summary>
        /// Read once at construction from the APP_ONDEMAND_URL environment variable; if the
        /// variable is unset, the value is an empty string.
        /// </summary>
        public override string OnDemandUrl { get; } = System.Environment.GetEnvironmentVariable("APP_ONDEMAND_URL") ?? "";
        public override string VersionLabel => "v57 #cc40ab10e";

        public override string CurbsideToken { get; } = "";

        public override string CurbsideAccountName { get; } = "";

        /// <summary>
        /// No curbside handoff modes are listed, and each read returns a new empty list.
        /// </summary>
        public override List<DeliveryMode> CurbsideSupportedHandoffModes => new List<DeliveryMode>();

        public override CurbsideTrackingProvider CurbsideTrackingProvider => CurbsideTrackingProvider.None;

        public override string AppLinks { get; } = "";

        public override bool DisplayRewardPoints => true;
        public override bool EnableFirebaseAnalytics => true;


        public override string DisplayGroupStyle => "default";
    }
}
