/*
 * Type with no members, usable as a payload type when no data is read.
 */
namespace MibeRex.Responses.Payloads
{
    internal class EmptyPayload
    {
    }
}
