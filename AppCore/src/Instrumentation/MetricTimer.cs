/*
 * Measures the span from construction to the first Dispose. It turns the elapsed milliseconds into
 * a metric through the supplied creator and publishes that metric as a MetricMessage.
 */
using AppCore.Instrumentation.Metrics;
using AppCore.Messaging.Messages;
using MvvmCross.Plugins.Messenger;
using System;
using System.Diagnostics;

namespace AppCore.Instrumentation
{
    /// <summary>
    /// Record timing metrics using stopwatch - call .Dispose() to end the timing
    /// </summary>
    internal class MetricTimer : IDisposable
    {
        IMvxMessenger _messenger;
        readonly Func<long, TimedMetricBase> _metricCreator;
        Stopwatch _stopWatch;
        bool _disposed;

        public MetricTimer(IMvxMessenger messenger, Func<long, TimedMetricBase> metricCreator)
        {
            _messenger = messenger;
            _metricCreator = metricCreator;
            _stopWatch = new Stopwatch();
            _stopWatch.Start();
        }

        public void Dispose()
        {
            // Repeat calls return here, so each timer yields at most one metric.
            if(_disposed)
                return;

            _disposed = true;
            if(_stopWatch == null)
                return;

            _stopWatch.Stop();
            var timedMetric = _metricCreator(_stopWatch.ElapsedMilliseconds);
            // With no messenger the metric is built but not published.
            _messenger?.Publish(new MetricMessage(this, timedMetric));
        }
    }
}
