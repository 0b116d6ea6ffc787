/*
 * Holds the Olo API key passed to the constructor; it can only be set there.
 */
namespace AppCore.Configuration
{
    public class EnvironmentKeys
    {
        public string OloApiKey { get; private set; }

        public EnvironmentKeys(string oloApiKey)
        {
            OloApiKey = oloApiKey;
        }
    }
}
