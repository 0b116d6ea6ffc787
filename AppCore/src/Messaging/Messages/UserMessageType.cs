/*
 * Separates informational user messages from error messages.
 */
namespace AppCore.Messaging.Messages
{
    public enum UserMessageType
    {
        Info,
        Error
    }
}
