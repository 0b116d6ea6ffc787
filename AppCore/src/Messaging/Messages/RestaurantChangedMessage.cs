/*
 * Messenger message that carries one Restaurant, set at construction and read-only to receivers.
 */
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.Messaging.Messages
{
    public class RestaurantChangedMessage : MvxMessage
    {       
        public Restaurant Restaurant { get; private set; }
        
        public RestaurantChangedMessage(object sender, Restaurant restaurant) : base(sender)
        {            
            Restaurant = restaurant;
        }
    }
}
