/*
 * Holds a user's auth token, first and last name, and email address.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
	public class User
	{
        public string AuthToken { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }
    }
}
