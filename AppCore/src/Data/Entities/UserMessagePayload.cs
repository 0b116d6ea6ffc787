/*
 * Carries a message, its id and a callback that gets an int result when the message is closed.
 */
using System;


namespace AppCore.Data.Entities
{
    public class UserMessagePayload
    {
        /// <summary>
        /// Used as the id when the caller does not give one.
        /// </summary>
        const int DefaultId = -1;

        public string Message { get; set; }
        public Action<int> AfterCloseAction { get; set; }
        public int Id { get; set; }

        public bool UsePresentingViewControllerForAlerts { get; private set; }

        public UserMessagePayload(string message, Action<int> action, int id = DefaultId, bool usePresentingViewControllerForAlerts = false)
        {
            Message = message;
            AfterCloseAction = action;
            Id = id;

            UsePresentingViewControllerForAlerts = usePresentingViewControllerForAlerts;
        }

        public UserMessagePayload(UserMessagePayload payload, Action<int> action, bool usePresentingViewControllerForAlerts = false)
        {
            Message = payload.Message;
            Id = payload.Id;
            // The copy chains the callbacks: the source payload's action runs first and then the
            // new one, and each is skipped when null.
            AfterCloseAction = (resultCode) =>
            {
                payload.AfterCloseAction?.Invoke(resultCode);

                action?.Invoke(resultCode);
            };
            
            // The presentation flag is not copied from the source payload and comes only from this
            // argument.
            UsePresentingViewControllerForAlerts = usePresentingViewControllerForAlerts;
        }
    }
}
