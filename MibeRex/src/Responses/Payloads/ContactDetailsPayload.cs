/*
 * Wrapper object holding the contact details as one string.
 */
namespace MibeRex.Responses.Payloads
{
    internal class ContactDetailsPayload
    {
        public string ContactDetails { get; set; }
    }
}
