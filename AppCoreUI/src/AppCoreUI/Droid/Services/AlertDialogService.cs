/*
 * Shows a single-button Android alert and returns a task that completes when that button is
 * pressed. Every overload ends in the five-argument ShowAsync. The shorter ones fill in a null
 * title or the default button text, and the payload forms take the message, the close action and
 * the alert flag from the payload.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AppCore.Data.Entities;
using AppCore.Services;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Shows a message with a single button; the task completes when the user closes it, after
    /// onComplete has run with the button's id.
    /// </summary>
    public class AlertDialogService : IAlertDialogService
    {
        /// <summary>
        /// The system's own text for the button when the caller gives none.
        /// </summary>
        private const string DefaultOkButton = "OK";

        private readonly Context _context;

        public AlertDialogService(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// onComplete gets the pressed button's id from the click event. It runs before the task
        /// completes, so an awaiting caller resumes only after it. The builder is shown at once,
        /// and the task is returned still pending.
        /// </summary>
        public Task ShowAsync(string message, Action<int> onComplete, string title, string okButton, bool usePresentingViewControllerForAlerts = false)
        {
            var closed = new TaskCompletionSource<bool>();
            new AlertDialog.Builder(_context)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(okButton, (sender, e) =>
                {
                    onComplete?.Invoke(e.Which);
                    closed.SetResult(true);
                })
                .Show();
            return closed.Task;
        }

        public Task ShowAsync(string message, Action<int> onComplete, string title, bool usePresentingViewControllerForAlerts = false)
        {
            return ShowAsync(message, onComplete, title, DefaultOkButton, usePresentingViewControllerForAlerts);
        }

        public Task ShowAsync(string message, Action<int> onComplete, bool usePresentingViewControllerForAlerts = false)
        {
            // Passes a null title, so the dialog has none.
            return ShowAsync(message, onComplete, null, usePresentingViewControllerForAlerts);
        }

        public Task ShowAsync(UserMessagePayload payload, string title, string okButton)
        {
            return ShowAsync(payload.Message, payload.AfterCloseAction, title, okButton, payload.UsePresentingViewControllerForAlerts);
        }

        public Task ShowAsync(UserMessagePayload payload, string title)
        {
            return ShowAsync(payload, title, DefaultOkButton);
        }

        public Task ShowAsync(UserMessagePayload payload)
        {
            return ShowAsync(payload, null);
        }
    }
}
