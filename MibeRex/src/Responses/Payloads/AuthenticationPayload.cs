/*
 * Pairs an authentication token with the user it belongs to.
 */
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class AuthenticationPayload
    {
        public string Token { get; set; }

        public User User { get; set; }
    }
}
