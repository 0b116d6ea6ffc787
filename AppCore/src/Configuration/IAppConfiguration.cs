/*
 * Declares the read-only settings the app runs on: the current environment and its keys, app
 * identity and version, main and home menu entries, enabled sign-in providers with LevelUp
 * settings, feature switches, external URLs, curbside settings, Facebook identifiers and display
 * options. Implementations supply values; consumers only read them.
 */
using System;
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.Configuration
{
	public interface IAppConfiguration
	{
        Environment CurrentEnvironment { get; }
		EnvironmentKeys Keys { get; }
        string ApplicationName { get; }
        string ApplicationVersion { get; }
        string DeviceId { get; }
        string StoreNamePrefix { get; }

        /// <summary>
        /// Each entry decides its own visibility through IMenuItem.IsVisible, so these lists can
        /// hold items a given user never sees.
        /// </summary>
        IList<IMenuItem> MainMenuItems { get; }
        IList<IMenuItem> HomeMenuItems { get; }
        List<AuthenticationProvider> AuthenticationProviders { get; }
        LevelUpConfiguration LevelUpConfiguration { get; }

        bool PrimarilyOrderingEnabled { get; }
        string FeedbackUrl { get; }
        string ExternalLoyaltySiteUrl { get;}
        string AccountUrl { get; }
        bool DisableContactPreferences { get; }
        bool ShowLegend { get; }
        bool SupportsOffersInbox { get; }
        bool SupportsQRCode { get; }

        string OnDemandUrl { get; }
        string VersionLabel { get; }
        string UrlScheme { get; }
        
        string CurbsideToken { get; }
        string CurbsideAccountName { get; }
        string AppLinks { get; }
        /// <summary>
        /// Read together with CurbsideTrackingProvider below, whose None value means no tracking
        /// provider is in use.
        /// </summary>
        List<DeliveryMode> CurbsideSupportedHandoffModes { get; }
        CurbsideTrackingProvider CurbsideTrackingProvider { get; }
        string FBApplicationId { get; }
        string FBApplicationDisplayName { get; }
        bool ForceWebViewLogin { get; }
        
        bool DisplayRewardPoints { get; }
        /// <summary>
        /// Held as a string here, not as the DisplayStyle enum.
        /// </summary>
        string DisplayGroupStyle { get; }
    }
}
