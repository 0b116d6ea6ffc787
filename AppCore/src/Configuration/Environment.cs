/*
 * Lists the environments an app configuration can report as current.
 */
namespace AppCore.Configuration
{
    public enum Environment
    {
        Dev,
        Staging,
        Live,
        OnDemand
    }
}
