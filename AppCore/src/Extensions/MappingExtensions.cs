/*
 * Converts a MibeRex API user into the app's User entity.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;

namespace AppCore.Extensions
{
    internal static class MappingExtensions
    {
        public static User ToAppUser(this MibeRex.Entities.User apiUser, 
            AuthenticationProvider? authenticationProvider,
            string externalAuthToken = null)
        {
            // Only the token, email and names come from the API user. The provider and external
            // token come from the caller, and externalAuthToken stays null when omitted.
            return new User
            {
                AuthToken = apiUser.AuthToken,
                EmailAddress = apiUser.EmailAddress,
                FirstName = apiUser.FirstName,
                LastName = apiUser.LastName,
                AuthenticationProvider = authenticationProvider,
                ExternalAuthenticationProviderToken = externalAuthToken,
            };
        }
    }
}
