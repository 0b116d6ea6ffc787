/*
 * Lists login provider kinds, including None for no provider.
 */
namespace AppCore
{
    public enum LoginProviderType
    {
        None,
        Olo,
        NativeAuth,
        ExternalAuth
    }
}
