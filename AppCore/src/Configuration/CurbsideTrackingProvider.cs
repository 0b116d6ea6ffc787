/*
 * Lists curbside tracking providers, where None selects no provider at all.
 */
namespace AppCore.Configuration
{
    public enum CurbsideTrackingProvider
    {
        None,
        FlyBuy,
        Arrive
    }
}
