/*
 * Messenger message with two flags, IsBlocking and IsStarted, both fixed at construction from the
 * blocking and started arguments.
 */
using MvvmCross.Plugins.Messenger;

namespace AppCore.Messaging.Messages
{
    public class ModalViewChangedMessage : MvxMessage
    {
        public bool IsBlocking { get; }
        public bool IsStarted { get; }

        public ModalViewChangedMessage(object sender, bool blocking, bool started) : base(sender)
        {
            IsBlocking = blocking;
            IsStarted = started;
        }
    }
}
