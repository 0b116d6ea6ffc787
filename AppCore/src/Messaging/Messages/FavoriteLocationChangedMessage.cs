/*
 * Messenger message that carries one BindableRestaurant, set once at construction and read-only to
 * receivers.
 */
using MvvmCross.Plugins.Messenger;
using AppCore.ViewModels.Adapters;

namespace AppCore.Messaging.Messages
{
    public class FavoriteLocationChangedMessage : MvxMessage
    {           
        public BindableRestaurant Restaurant { get; private set; }      
        public FavoriteLocationChangedMessage(object sender, BindableRestaurant restaurant) : base(sender)
        {   
            Restaurant = restaurant;
        }
    }
}
