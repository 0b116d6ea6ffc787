/*
 * Wrapper object holding a redirect URL as a string.
 */
namespace MibeRex.Responses.Payloads
{
    internal class ExternalAuthStartPayload
    {
        public string RedirectUrl { get; set; }
    }
}
