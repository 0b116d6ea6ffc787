/*
 * Messenger message with a warning text and an action to run after closing. The action stays
 * settable after construction, so receivers can replace it.
 */
using MvvmCross.Plugins.Messenger;
using System;

namespace AppCore.Messaging.Messages
{
    public class BasketValidationWarningMessage : MvxMessage
    {
        public string Message { get; private set; }

        public Action AfterCloseAction { get; set; }

        public BasketValidationWarningMessage(object sender, string message, Action closeAction) : base(sender)
        {
            Message = message;
            AfterCloseAction = closeAction;
        }
    }
}
