/*
 * Decides when to show the system permission request and when to point the user to the app's
 * settings instead. It keeps its per-permission bookkeeping in a key-value store. Three
 * dictionaries are loaded once in the constructor, and each is written back whole after every
 * change. RequestPermissionAsync can show a rationale dialog, runs the system request and raises a
 * capped prompt counter that ShouldRequestPermissionAsync reads later.
 * DisplayAppSettingsPromptAsync shows a settings dialog that gains a "don't ask again" button from
 * its second showing on; once the permission is granted, those settings flags are cleared.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppCore.Data.Entities;
using static AppCore.Data.Entities.KeyValuePair;
using AppCore.Data.Repositories;
using AppCore.Logging;
using MvvmCross.Platform;
using MvvmCross.Localization;

using Plugin.Permissions.Abstractions;

namespace AppCore.Services
{
    public class PermissionsService : IPermissionsService
    {
        private readonly IKeyValueStore _keyValueStore;
        private readonly IPlatformPermissionsService _platformPermissionsService;
        private readonly IDialogInputService _dialogInputService;
        private readonly IMvxLanguageBinder _language;
        private readonly IAnalyticsDispatcher _analyticsEngine;
        private readonly bool _platformPermissionRationaleEnabled;

        /// <summary>
        /// Number of system request prompts per permission, capped at PromptLimit and read by
        /// ShouldRequestPermissionAsync.
        /// </summary>
        private readonly IDictionary<Permission, int> _permissionRequestPromptCount;
        /// <summary>
        /// Set to true when the user picks the neutral "don't ask again" choice on the settings
        /// prompt; while true, that prompt is suppressed until the permission is seen as granted.
        /// </summary>
        private readonly IDictionary<Permission, bool> _disablePermissionsSettingsPrompt;
        /// <summary>
        /// Set to true after the settings prompt has been shown once, so the neutral button is
        /// offered from the second showing on.
        /// </summary>
        private readonly IDictionary<Permission, bool> _enableDontAskAgainButtonOnPermissionSettingsPrompt;

        /// <summary>
        /// With a limit of 1, the counter only records whether a request was ever made for a
        /// permission.
        /// </summary>
        private const int PromptLimit = 1;

        public PermissionsService(IKeyValueStore keyValueStore, IPlatformPermissionsService platformPermissionsServices, IDialogInputService dialogInputService, IMvxLanguageBinder language, IAnalyticsDispatcher analyticsDispatcher, bool platformPermissionRationalEnabled)
        {
            _keyValueStore = keyValueStore;
            _platformPermissionsService = platformPermissionsServices;
            _dialogInputService = dialogInputService;
            _language = language;
            _platformPermissionRationaleEnabled = platformPermissionRationalEnabled;
            _analyticsEngine = analyticsDispatcher;
            // Each dictionary falls back to an empty one when nothing is stored, so the rest of
            // the class starts from empty bookkeeping rather than null.
            _permissionRequestPromptCount = _keyValueStore.Get<Dictionary<Permission, int>>(StoreKey.PermissionRequestPromptCount) ?? new Dictionary<Permission, int>();
            _disablePermissionsSettingsPrompt = _keyValueStore.Get<Dictionary<Permission, bool>>(StoreKey.DisablePermissionsSetting) ?? new Dictionary<Permission, bool>();
            _enableDontAskAgainButtonOnPermissionSettingsPrompt = _keyValueStore.Get<Dictionary<Permission, bool>>(StoreKey.EnableDontAskAgainButtonOnSettingPrompt) ?? new Dictionary<Permission, bool>();
        }

        public async Task<PermissionStatus> GetPermissionStatusAsync(Permission permission)
        {
            return await _platformPermissionsService.CheckPermissionStatusAsync(permission);
        }

        public async Task<bool> PermissionGrantedAsync(Permission permission)
        {
            return await GetPermissionStatusAsync(permission) == PermissionStatus.Granted;
        }

        public async Task<bool> PermissionDeniedAsync(Permission permission)
        {
            return await GetPermissionStatusAsync(permission) == PermissionStatus.Denied;
        }

        public async Task<bool> RequestPermissionAsync(Permission permission, string rationaleTitle = null, string rationaleMessage = null)
        {
            if (await PermissionGrantedAsync(permission))
                return true;

            var permissions = new[] { permission };

            // The rationale needs the configuration flag, a platform report that a rationale
            // should be shown, and a non-empty title or message. The dialog's result is ignored;
            // awaiting it only holds back the system request until the dialog is dismissed.
            var showRationale = _platformPermissionRationaleEnabled && await _platformPermissionsService.ShouldShowRequestPermissionRationaleAsync(permission)
                                && (!string.IsNullOrEmpty(rationaleTitle) || !string.IsNullOrEmpty(rationaleMessage));

            if (showRationale)
            {
                DialogParameters dialogParams = new DialogParameters
                {
                    Title = rationaleTitle,
                    Message = rationaleMessage,
                    PositiveButton = _language.GetText("DefaultDialogOKText")
                };
                await _dialogInputService.GetChoiceAsync(dialogParams);
            }

            var requestStatus = await _platformPermissionsService.RequestPermissionsAsync(permissions);
            // Counted after every system request, whatever its outcome.
            IncrementPermissionPromptCount(permission);

            // If reading the permission's result throws, for example because the result is null,
            // the error is logged with the permission and the result text, and the method reports
            // false.
            try
            {
                return requestStatus[permission] == PermissionStatus.Granted; 
            }
            catch (Exception e)
            {
                var logger = Mvx.Resolve<ILogger>();
                var customData = new Dictionary<string, string>
                {
                    ["Requested Key"] = permission.ToString(),
                    ["Permission Data"] = requestStatus?.ToString()
                };
                logger.Error(e, customData);
            }

            return false;
        }

        /// <summary>
        /// Returns false when the permission is already granted. Otherwise it returns true if no
        /// request was made yet (count 0 &lt; 1), if rationales are enabled and the platform would
        /// show one, or if the status is Unknown. Example: count 1, rationale disabled, status
        /// Denied gives false, which a caller can use to offer the settings prompt instead.
        /// </summary>
        public async Task<bool> ShouldRequestPermissionAsync(Permission permission)
        {
            if (await PermissionGrantedAsync(permission))
                return false;

            // A missing entry leaves the count at 0.
            _permissionRequestPromptCount.TryGetValue(permission, out int requestPermissionPromptCount);

            var canPromptAgain = requestPermissionPromptCount < PromptLimit ||
                    _platformPermissionRationaleEnabled && await _platformPermissionsService.ShouldShowRequestPermissionRationaleAsync(permission);            
            
            // The status is read a second time only when canPromptAgain is false, because ||
            // short-circuits.
            return canPromptAgain || await GetPermissionStatusAsync(permission) == PermissionStatus.Unknown;
        }

        /// <summary>
        /// Returns true only when the user picks the settings button and the platform reports that
        /// settings opened. Every other path logs PermissionDenied and returns false.
        /// </summary>
        public async Task<bool> DisplayAppSettingsPromptAsync(Permission permission, string promptTitle, string promptMessage)
        {
            if (!await ShouldDisplayAppSettingsPromptDialogAsync(permission))
                return false;

            var dialogParameters = new DialogParameters
            {
                Title = promptTitle,
                Message = promptMessage,
                PositiveButton = _language.GetText("PermissionService_AppSettingsPrompt_SettingsButton"),
                NegativeButton = _language.GetText("PermissionService_AppSettingsPrompt_DenyButton"),
                ApplyUniformNeutralButtonStyle = true,
            };

            // A missing entry leaves enableDontAskAgainButton false, and that value also drives
            // the step after the dialog.
            if (_enableDontAskAgainButtonOnPermissionSettingsPrompt.TryGetValue(permission, out bool enableDontAskAgainButton) && enableDontAskAgainButton)
                dialogParameters.NeutralButton = _language.GetText("PermissionService_AppSettingsPrompt_DontAskAgainButton");

            var selectedChoice =
                await _dialogInputService.GetChoiceAsync(dialogParameters);

            // On the first showing the flag is false, so there is no neutral button; the flag is
            // then set and stored, so the next showing includes the button.
            if (!enableDontAskAgainButton)
            {
                _enableDontAskAgainButtonOnPermissionSettingsPrompt[permission] = true;
                _keyValueStore.Store(StoreKey.EnableDontAskAgainButtonOnSettingPrompt, _enableDontAskAgainButtonOnPermissionSettingsPrompt);
            }

            // If OpenAppSettings returns false, control falls through and the choice is logged as
            // a denial.
            if (selectedChoice == ButtonType.Positive && _platformPermissionsService.OpenAppSettings())
            {
                LogEvent(permission, "OpenSettings");
                return true;
            }

            // The neutral choice also falls through to the PermissionDenied event, so two events
            // are recorded for it.
            if (selectedChoice == ButtonType.Neutral)
            {
                _disablePermissionsSettingsPrompt[permission] = true;
                _keyValueStore.Store(StoreKey.DisablePermissionsSetting, _disablePermissionsSettingsPrompt);
                LogEvent(permission, "DontAskAgain");
            }

            LogEvent(permission, "PermissionDenied");
            return false;
        }

        /// <summary>
        /// A grant resets both flags. If the permission is later lost, the settings prompt starts
        /// again in its first form, without the neutral button.
        /// </summary>
        private async Task<bool> ShouldDisplayAppSettingsPromptDialogAsync(Permission permission)
        {
            if (await PermissionGrantedAsync(permission))
            {
                ResetPermissionsSettingsValues(permission);
                return false;
            }

            _disablePermissionsSettingsPrompt.TryGetValue(permission, out bool disablePermissionsSettingsPrompt);

            return !disablePermissionsSettingsPrompt;
        }

        /// <summary>
        /// The count only rises while it is below the limit, so the store is written only when the
        /// value changes.
        /// </summary>
        private void IncrementPermissionPromptCount(Permission permission)
        {
            if (_permissionRequestPromptCount == null)
                return;

            _permissionRequestPromptCount.TryGetValue(permission, out int requestPermissionPromptCount);
            if (requestPermissionPromptCount < PromptLimit)
            {
                _permissionRequestPromptCount[permission] = ++requestPermissionPromptCount;
                _keyValueStore.Store(StoreKey.PermissionRequestPromptCount, _permissionRequestPromptCount);
            }
        }

        private void ResetPermissionsSettingsValues(Permission permission)
        {
            if (_disablePermissionsSettingsPrompt == null || _enableDontAskAgainButtonOnPermissionSettingsPrompt == null)
                return;

            _disablePermissionsSettingsPrompt[permission] = false;
            _keyValueStore.Store(StoreKey.DisablePermissionsSetting, _disablePermissionsSettingsPrompt);

            _enableDontAskAgainButtonOnPermissionSettingsPrompt[permission] = false;
            _keyValueStore.Store(StoreKey.EnableDontAskAgainButtonOnSettingPrompt, _enableDontAskAgainButtonOnPermissionSettingsPrompt);
        }

        /// <summary>
        /// The event name is "PermissionService-" followed by the permission's name. Nothing is
        /// logged when no dispatcher was supplied.
        /// </summary>
        private void LogEvent(Permission permission, string action)
        {
            _analyticsEngine?.LogEvent($"PermissionService-{permission.ToString()}", action, null);
        }
    }
}
