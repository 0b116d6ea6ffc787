/*
 * Lists the sign-in providers the app knows; IAppConfiguration exposes a list of these as
 * AuthenticationProviders.
 */
namespace AppCore.Configuration
{
    public enum AuthenticationProvider
    {
        Olo,
        Apple,
        Facebook,
        Google,
        LevelUp,
        Punchh,
        Paytronix,
        AmericanEagle,
        FishbowlDelTaco,
        FishbowlNewks,
        HootsClub,
        FishbowlBWR,
        SessionMBostonMarket,
        Spendgo,
        FishbowlBertuccis
    }
}
