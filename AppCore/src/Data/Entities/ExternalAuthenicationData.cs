/*
 * Pairs an AuthToken and an ExternalToken with the AuthenticationProvider they belong to.
 */
using AppCore.Configuration;

namespace AppCore.Data.Entities
{
    public class ExternalAuthenicationData
    {
        public string AuthToken { get; set; }
        public string ExternalToken { get; set; }
        public AuthenticationProvider AuthenticationProvider { get; set; }
    }
}
