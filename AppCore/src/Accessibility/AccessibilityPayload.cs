/*
 * Keeps a current accessibility State, a base message key and one message per state, so GetMessage
 * returns whatever message is registered for State right now.
 */
using System.Collections.Generic;

namespace AppCore.Accessibility
{
    /// <summary>
    /// DTO for management of UI elements and speech accessibility
    /// </summary>
    public class AccessibilityPayload
    {
        public AccessibilityState State { get; set; }
        public string BaseMessageKey { get; set; }
        public bool Initialized { get; set; }

        Dictionary<AccessibilityState, string> _stateMessages = new Dictionary<AccessibilityState, string>();

        public AccessibilityPayload(AccessibilityState state, string baseMessageKey)
        {
            State = state;
            BaseMessageKey = baseMessageKey;
        }

        public void AddOrReplaceMessage(AccessibilityState state, string message)
        {
            // The indexer overwrites an existing message for the same state rather than throwing.
            _stateMessages[state] = message;
        }

        public string GetMessage()
        {
            // An unregistered state yields an empty string, never null.
            return !_stateMessages.ContainsKey(State) ? string.Empty : _stateMessages[State];
        }
    }
}
