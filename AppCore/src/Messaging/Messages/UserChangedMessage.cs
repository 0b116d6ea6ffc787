/*
 * Messenger message that carries one User, set at construction and read-only to receivers.
 */
using MvvmCross.Plugins.Messenger;
using AppCore.Data.Entities; 

namespace AppCore.Messaging.Messages
{
    public class UserChangedMessage : MvxMessage
    {       
        public User User { get; private set; }
        
        public UserChangedMessage(object sender, User user) : base(sender)
        {            
            User = user;
        }
    }
}
