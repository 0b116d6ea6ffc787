/*
 * Messenger message carrying an order status plus the UpdateMostRecentOrders flag, which is false
 * unless the sender passes true.
 */
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.Messaging.Messages
{
    public class MostRecentOrderChangedMessage : MvxMessage
    {
        public OrderStatus Order { get; private set; }
        public bool UpdateMostRecentOrders { get; private set; }      
        public MostRecentOrderChangedMessage(object sender, OrderStatus order, bool updateMostRecentOrders = false) : base(sender)
        {
            Order = order;
            UpdateMostRecentOrders = updateMostRecentOrders;
        }
    }
}
