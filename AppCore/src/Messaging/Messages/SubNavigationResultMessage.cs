/*
 * Messenger message pairing a result object with a string message id; the id stays settable, the
 * result does not.
 */
using MvvmCross.Plugins.Messenger;

namespace AppCore.Messaging.Messages
{
    public class SubNavigationResultMessage : MvxMessage
    {
        public object Result { get; private set; }
        public string MessageId { get; set; }

        public SubNavigationResultMessage(object sender, string messageId, object result) : base(sender)
        {
            Result = result;
            MessageId = messageId;
        }
    }
}
