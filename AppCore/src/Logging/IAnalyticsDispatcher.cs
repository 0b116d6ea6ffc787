namespace AppCore.Logging
{
    /// <summary>
    /// Used to manage multiple analytics services by dispatching to all registered engines
    /// </summary>
    public interface IAnalyticsDispatcher : IAnalyticsEngine
    {
        /// <summary>
        /// Each added engine receives every call made on the dispatcher.
        /// </summary>
        void AddAnalayticsEngine(IAnalyticsEngine engine);
    }
}
