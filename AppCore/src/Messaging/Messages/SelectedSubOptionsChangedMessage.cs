/*
 * Messenger message that carries one IMenuOption, given at construction and read-only to
 * receivers.
 */
using AppCore.ViewModels.Adapters;
using MvvmCross.Plugins.Messenger;

namespace AppCore.Messaging.Messages
{
    public class SelectedSubOptionsChangedMessage : MvxMessage
    {
        public SelectedSubOptionsChangedMessage(object sender, IMenuOption option) : base(sender)
        {
            Option = option;
        }

        public IMenuOption Option { get; private set; }
    }
}
