/*
 * Batches timed metrics and uploads them through IMellaniaClient.LogMetrics. Log enqueues onto a
 * concurrent queue from any thread. The constructor starts a background loop that waits 30 seconds
 * and then calls Flush, repeating while _isSyncing is true. Flush drains the queue, skips batches
 * made only of metric-upload calls, drops entries older than five minutes, sends the rest and
 * re-queues them if anything throws. Dispose stops the loop and runs one forced, blocking flush.
 */
using AppCore.Instrumentation.Metrics;
using AppCore.Logging;
using MibeRex;
using AppCore.Services;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using MibeRex.Entities;
using System.Collections.Generic;

namespace AppCore.Instrumentation
{
    public class MetricService : IMetricService, IDisposable
    {
        const int MillisecondsPerSecond = 1000;
        /// <summary>
        /// Age limit for sending: at flush, a metric whose TimeOccurredUtc is more than this many
        /// minutes before the clock's current time is dropped.
        /// </summary>
        const int FlushWindowMinutes = 5;
        /// <summary>
        /// 30 × 1000 = 30000 milliseconds, the unit Task.Delay expects.
        /// </summary>
        const int FlushIntervalMilliseconds = 30 * MillisecondsPerSecond;
        const string MetricSource = "apps";

        private readonly IClock _clock;
        private readonly ILogger _logger;
        private readonly IMellaniaClient _oloClient;

        private ConcurrentQueue<TimedMetricBase> _timedMetrics = new ConcurrentQueue<TimedMetricBase>();
        /// <summary>
        /// Cleared only by Dispose; it ends the background loop and makes non-forced flushes return
        /// at once.
        /// </summary>
        private bool _isSyncing = true;

        public MetricService(IClock clock, ILogger logger, IMellaniaClient oloClient)
        {
            _clock = clock;
            _logger = logger;
            _oloClient = oloClient;

            StartSyncing();
        }

        public void Log(TimedMetricBase timedMetric)
        {
            LogTrace($"logging timed metric {timedMetric}");
            _timedMetrics.Enqueue(timedMetric);
        }

        private void StartSyncing()
        {
            Task.Run(async () =>
            {
                // The delay comes before the first flush, so nothing is sent during the first 30
                // seconds.
                while(_isSyncing)
                {
                    await Task.Delay(FlushIntervalMilliseconds);
                    await Flush();
                }
            });
        }

        // Internal access for easy testing only
        internal async Task Flush(bool forced = false)
        {
            if(!forced && !_isSyncing)
                return;

            if(_timedMetrics == null || _oloClient == null || _clock == null)
                return;

            var metrics = new List<TimedMetricBase>();
            try
            {
                TimedMetricBase queuedMetric;
                // Draining into a local list lets Log keep enqueuing during the upload; anything
                // logged after the drain waits for the next flush.
                while(_timedMetrics.TryDequeue(out queuedMetric))
                    metrics.Add(queuedMetric);

                LogTrace($"Flush called for {metrics.Count} metric(s)");

                if(!metrics.Any())
                    return;

                // Ignore output from calls to metrics api
                var logMetricsCalls = metrics.Where(metric => (metric as ApiCallTimedMetric)?.IsLogMetricsCall ?? false);
                // When every drained metric is a LogMetrics call, the batch is discarded without
                // re-queueing. When any other metric is present, the LogMetrics calls are sent
                // along with it.
                if(!metrics.Except(logMetricsCalls).Any())
                    return;

                // TimeOccurredUtc comes from DateTime.UtcNow but the cutoff comes from _clock.
                // Example: a clock at 10:00 gives a cutoff of 09:55, so a metric stamped 09:54 is
                // removed and one stamped 09:56 is kept.
                var dropMetricsBeforeUtc = _clock.UtcTimeNow.AddMinutes(-FlushWindowMinutes);
                var droppedCount = metrics.RemoveAll(metric => metric.TimeOccurredUtc < dropMetricsBeforeUtc);
                if(droppedCount > 0)
                    LogTrace($"Dropped {droppedCount} old metric(s)");

                if(!metrics.Any())
                    return;

                LogTrace($"Flushing {metrics.Count} metric(s)");
                // A metric with null Tags is sent with an empty tag list.
                var apiMetrics = metrics.Select(metric => new TimedMetric
                {
                    Key = metric.KeyName,
                    Duration = metric.ElapsedMilliseconds,
                    Tags = metric.Tags?.ToList() ?? System.Linq.Enumerable.Empty<string>().ToList()
                }).ToList();

                await _oloClient?.LogMetrics(MetricSource, apiMetrics);
                LogTrace($"Successfully flushed {metrics.Count} metric(s)");
            }
            catch(Exception ex)
            {
                // Only what is still in the local list goes back, so metrics already dropped as
                // too old stay dropped; re-queued items land behind any logged meanwhile.
                LogTrace("Error flushing metrics, adding them back to the queue");
                _logger?.Error(ex);

                //there was an error, add metrics back in the queue
                foreach(var metric in metrics)
                    _timedMetrics.Enqueue(metric);
            }
        }

        // Called when the mobile app is sent to the background, or terminates
        public void Dispose()
        {
            _isSyncing = false;
            LogTrace("Disposing, doing one last flush");
            // Task.Run moves the flush onto the thread pool so its awaits do not need the calling
            // thread, which Wait blocks until the final upload finishes or fails.
            Task.Run(() => Flush(forced: true)).Wait();
        }

        private void LogTrace(string message)
        {
            _logger?.Trace($"({_clock?.UtcTimeNow}): [MetricService] {message}");
        }
    }
}
