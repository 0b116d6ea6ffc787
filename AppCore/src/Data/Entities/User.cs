/*
 * Holds a user's profile and authentication data; AuthenticationProvider is nullable, so having no
 * provider is a valid state.
 */
using AppCore.Configuration;

namespace AppCore.Data.Entities
{
    public class User
    {
        public string AuthToken { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public AuthenticationProvider? AuthenticationProvider { get; set; }
        public string ExternalAuthenticationProviderToken { get; set; }
        public string NativeUserId { get; set; }
    }
}
