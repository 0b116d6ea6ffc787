/*
 * Messenger message with a message type and a value that is either a UserMessagePayload or any
 * other object.
 */
using System;
using MvvmCross.Plugins.Messenger;
using AppCore.Data.Entities;

namespace AppCore.Messaging.Messages
{
    public class UserMessage : MvxMessage
    {
        private readonly object _value;

        public UserMessage(object sender, UserMessageType type, object value) : base(sender)
        {
            Type = type;
            _value = value;
        }

        public UserMessageType Type { get; private set; }

        /// <summary>
        /// A payload gives its own Message and other values use ToString, so a null value throws
        /// here.
        /// </summary>
        public string Message { get { return Payload != null ? Payload.Message : _value.ToString(); } }

        public UserMessagePayload Payload { get { return _value as UserMessagePayload; } }
    }
}
