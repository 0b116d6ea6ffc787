/*
 * Messenger message that carries one Basket, set at construction, along with the sender inherited
 * from MvxMessage.
 */
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.Messaging.Messages
{
    public class BasketChangedMessage : MvxMessage
    {
        public Basket Basket { get; private set; }
        public BasketChangedMessage(object sender, Basket basket) : base(sender)
        {
            Basket = basket;
        }
    }
}
