/*
 * Messenger message that carries one timed metric; MetricTimer publishes it when a timer is
 * disposed.
 */
using MvvmCross.Plugins.Messenger;
using AppCore.Instrumentation.Metrics;

namespace AppCore.Messaging.Messages
{
    public class MetricMessage : MvxMessage
    {
        public TimedMetricBase TimedMetric { get; }

        public MetricMessage(object sender, TimedMetricBase timedMetric) : base(sender)
        {
            TimedMetric = timedMetric;
        }
    }
}
