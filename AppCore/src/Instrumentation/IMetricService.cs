/*
 * Logs timed metrics; being IDisposable, owners must dispose it when finished.
 */
using System;
using AppCore.Instrumentation.Metrics;

namespace AppCore.Instrumentation
{
    public interface IMetricService : IDisposable
    {
        void Log(TimedMetricBase timedMetric);
    }
}
