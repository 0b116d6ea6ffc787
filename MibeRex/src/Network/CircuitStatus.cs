/*
 * Immutable result of a circuit check: open with a user-facing message, or closed with none.
 * Instances come only from the Open and Closed factories, since the constructor is private, and
 * JsonRestClient reads IsOpen and UserMessage to decide whether to throw.
 */
namespace MibeRex.Network
{
    public class CircuitStatus
    {
        private bool _open;
        private string _userMessage;

        private CircuitStatus(bool open, string userMessage = null)
        {
            _open = open;
            _userMessage = userMessage;
        }

        public static CircuitStatus Open(string userMessage)
        {
            return new CircuitStatus(true, userMessage);
        }

        public static CircuitStatus Closed()
        {
            return new CircuitStatus(false);
        }

        public bool IsOpen { get { return _open; } }
        public string UserMessage { get { return _userMessage; } }
    }
}
