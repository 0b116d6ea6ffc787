/*
 * Common base for timed metrics: stores the elapsed milliseconds and the UTC time the metric
 * object was built, which MetricService compares against its age limit.
 */
using System;
using System.Collections.Generic;

namespace AppCore.Instrumentation.Metrics
{
    public abstract class TimedMetricBase
    {
        protected TimedMetricBase(long elapsedMilliseconds)
        {
            TimeOccurredUtc = DateTime.UtcNow;
            ElapsedMilliseconds = elapsedMilliseconds;
        }

        public abstract string KeyName { get; }

        public abstract IEnumerable<string> Tags { get; }

        public DateTime TimeOccurredUtc { get; }

        public long ElapsedMilliseconds { get; }
    }
}
