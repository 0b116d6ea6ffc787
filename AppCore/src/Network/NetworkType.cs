/*
 * Network reachability levels, from Unknown and None up to Internet.
 */
namespace AppCore.Network
{
    public enum NetworkType
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }
}
