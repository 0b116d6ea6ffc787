/*
 * View model for the screen shown right after an order is placed, built on the shared order
 * display base with reordering and the time placed turned off. The thank-you block shows only when
 * the vendor has supplied text. CurbsideVendor builds a key from configuration and the restaurant.
 * A lazily built command asks for location permission when curbside is supported. Once the prompt
 * is handled, it records itself as the current command and publishes a finished message.
 */
using System.Threading.Tasks;
using AppCore.Constants;
using AppCore.Data.Repositories;
using AppCore.Logging;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Localization;
using MvvmCross.Plugins.Messenger;
using Plugin.Permissions.Abstractions;
using AppCore.Services;
using AppCore.Configuration;
using System;
using System.Windows.Input;

namespace AppCore.ViewModels.Checkout
{
    public class OrderPlacedViewModel : OrderDisplayViewModelBase
    {
        private readonly IKeyValueStore _keyValueStore;
        private readonly IPermissionsService _permissionsService;
        private ICommand _displayLocationPermissionPromptCommand;

        public OrderPlacedViewModel(IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ISearchService searchService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IDialogInputService inputService,
            IKeyValueStore keyValueStore,
            IPermissionsService permissionsService,
            IAccessibilityManager accessibilityManager,
            IMvxLanguageBinder languageBinder = null)
        : base(messenger, basketService, configuration, userService, searchService, logger, analyticsEngine, inputService, accessibilityManager, keyValueStore, languageBinder)
        {
            _keyValueStore = keyValueStore;
            _permissionsService = permissionsService;
        }

        public override bool CanReOrder
        {
            get { return false; }
        }

        public override bool ShowTimePlaced
        {
            get { return false; }
        }

        public override bool ShowThankYou
        {
            // Either field alone is enough: a blank header with a non-blank instruction still
            // shows the thank-you block.
            get { return !string.IsNullOrWhiteSpace(VendorThankYouHeader) || !string.IsNullOrWhiteSpace(VendorThankYouInstruction); }
        }

        public string CurbsideVendor
        {
            // Joins the curbside account name and the restaurant's external reference with an
            // underscore, so "X" and "42" give "X_42".
            get { return this.Configuration.CurbsideAccountName + "_" + Restaurant.ExternalReference; }
        }


        public ICommand DisplayLocationPermissionPromptCommand
        {
            // Built on first access and cached, so every binding shares one command instance.
            get { return _displayLocationPermissionPromptCommand ?? (_displayLocationPermissionPromptCommand = new MvxCommand(async () => await DisplayLocationPermissionPrompt())); }
        }

        public class NavigationParameters : NavigationParametersBase
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(string orderId, string contactNumber, string vehicleMake, string vehicleModel, string vehicleLicensePlate, string vehicleColor, DateTime timeWanted)
            : base(orderId, contactNumber, vehicleMake, vehicleModel, vehicleLicensePlate, vehicleColor, timeWanted)
            {
            }
        }

        async Task DisplayLocationPermissionPrompt()
        {
            // When curbside is unsupported the method returns before setting CurrentCommand, so no
            // finished message is published.
            if (!SupportsCurbside) return;

            // If the service says the permission can still be requested, the system prompt is
            // shown. Otherwise the user is only pointed to the app settings.
            if (await _permissionsService.ShouldRequestPermissionAsync(Permission.Location))
            {
                bool isPermissionGranted = await _permissionsService.RequestPermissionAsync(Permission.Location,
                    Language.GetText("PermissionService_PermissionRequestRationale_Location_Title"),
                    Language.GetText("PermissionService_PermissionRequestRationale_Location_Message"));

                // Only a grant is logged; a refusal records no event.
                if (isPermissionGranted)
                    LogEvent("PermissionService-Location", "PermissionGranted", "OrderPlaced");
            }
            else
            {
                await _permissionsService.DisplayAppSettingsPromptAsync(Permission.Location,
                    Language.GetText("PermissionService_AppSettingsPrompt_Location_Title"),
                    Language.GetText("PermissionService_AppSettingsPrompt_Location_Message"));
            }
            // CurrentCommand is set before publishing so listeners of the finished message can
            // tell which command completed.
            CurrentCommand = DisplayLocationPermissionPromptCommand;
            PublishCommandFinishedMessage();
        }

    }
}
