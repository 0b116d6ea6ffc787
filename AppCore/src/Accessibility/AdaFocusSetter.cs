/*
 * Maps commands to callbacks and, whenever a CommandFinishedMessage arrives on the messenger, runs
 * the callback registered for that message's command with its result code. The constructor
 * subscribes at once, so callbacks added through AddFocusCommand keep firing until Dispose
 * unsubscribes and empties the map.
 */
using System;
using System.Collections.Generic;
using AppCore.Messaging.Messages;
using MvvmCross.Plugins.Messenger;
using System.Windows.Input;

namespace AppCore.Accessibility
{ 
    public class AdaFocusSetter : IAdaFocusSetter
    {
        MvxSubscriptionToken _focusToken;
        IMvxMessenger _messenger;

        /// <summary>
        /// Keyed by each command's hash code, so a later registration for a command with the same
        /// hash code replaces the earlier action.
        /// </summary>
        Dictionary<int, Action<int>> _commandMapping = new Dictionary<int, Action<int>>();

        public AdaFocusSetter(IMvxMessenger messenger)
        {
            _messenger = messenger;
            _focusToken = _messenger.Subscribe<CommandFinishedMessage>(OnCommandFinished);        
        }

        public void AddFocusCommand(Action<int> action, params ICommand[] commands)
        {
            foreach (var command in commands)
                _commandMapping[command.GetHashCode()] = action;
        }

        public void Dispose()
        {
            _messenger?.Unsubscribe<CommandFinishedMessage>(_focusToken);
            _commandMapping?.Clear();
        }

        private void OnCommandFinished(CommandFinishedMessage message)
        {
            // Messages with no command, or for commands never registered, are ignored.
            if (message?.Command == null) return;

            _commandMapping.TryGetValue(message.Command.GetHashCode(), out var action);

            if (action == null) return;

            action(message.ResultCode);
        }
    }
}
