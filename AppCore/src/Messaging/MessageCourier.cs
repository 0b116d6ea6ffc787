/*
 * Shows error and info alerts to the user. It resolves the main-thread dispatcher and the alert
 * dialog service from the MvvmCross container on first use, then runs the dialog on the UI thread.
 * Both Deliver methods hand off the work and return without waiting for the dialog to finish.
 */
using System;
using AppCore.Data.Entities;
using AppCore.Services;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using static MvvmCross.Platform.Mvx;

namespace AppCore.Messaging
{
    public class MessageCourier : IUserMessageCourier
    {
        /// <summary>
        /// Lazy resolution defers the container lookups until a message is delivered, so the
        /// courier can be built before those services are registered.
        /// </summary>
        private readonly Lazy<IMvxMainThreadDispatcher> _uiThreadDispatcher = new Lazy<IMvxMainThreadDispatcher>(() => Resolve<IMvxMainThreadDispatcher>());
        private readonly Lazy<IAlertDialogService> _alertDialog = new Lazy<IAlertDialogService>(() => Resolve<IAlertDialogService>());

        public void DeliverError(string message,  Action<int> onClose = null, bool usePresentingViewControllerForAlerts = false)
        {
            ShowMessage(message, onClose, usePresentingViewControllerForAlerts);
        }

        public void DeliverInfo(UserMessagePayload payload)
        {
            ShowMessage(payload);
        }

        private void ShowMessage(string message,  Action<int> onClose = null, bool usePresentingViewControllerForAlerts = false)
        {
            _uiThreadDispatcher.Value.RequestMainThreadAction(async () =>
            {
                await _alertDialog.Value.ShowAsync(message, onClose, usePresentingViewControllerForAlerts);
            });
        }

        private void ShowMessage(UserMessagePayload payload)
        {
            _uiThreadDispatcher.Value.RequestMainThreadAction(async () =>
            {
                await _alertDialog.Value.ShowAsync(payload);
            });
        }
    }
}
