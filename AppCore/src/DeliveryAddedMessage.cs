/*
 * Carries a newly added delivery through the MvvmCross messenger, keeping the sender given to the
 * base message.
 */
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore {
    public class DeliveryAddedMessage : MvxMessage {
        public DeliveryAddedMessage(object sender, Delivery delivery) : base(sender) {
            Added = delivery;
        }

        public Delivery Added { get; private set; }
    }
}
