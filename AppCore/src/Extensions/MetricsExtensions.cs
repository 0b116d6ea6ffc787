/*
 * Publishes an API call timing through the messenger, attributed to the first method found on the
 * stack whose declaring type belongs to the MellaniaClient assembly.
 */
using System.Net.Http;
using System.Reflection;
using AppCore.Instrumentation.Diagnostics;
using AppCore.Instrumentation.Metrics;
using AppCore.Messaging.Messages;
using MvvmCross.Plugins.Messenger;
using MibeRex;

namespace AppCore.Extensions
{
    public static class MetricsExtensions
    {
        /// <summary>
        /// The full assembly name is computed once and used to recognize client frames.
        /// </summary>
        private static readonly string OloClientAssemblyFullName = typeof(MellaniaClient).GetTypeInfo().Assembly.FullName;

        public static void PublishMetric(
            this HttpMessageHandler handler,
            IMvxMessenger messenger,
            IStackTrace stackTrace,
            long elapsedMilliseconds,
            bool successful)
        {
            // Scans from the highest frame index down to zero and stops at the first match, so at
            // most one metric is published per call. If no frame matches, nothing is sent.
            var frame = stackTrace.FrameCount - 1;

            while (frame >= 0)
            {
                var method = stackTrace.GetFrame(frame).GetMethod();
                var methodType = method.DeclaringType;
                var assemblyName = methodType.GetTypeInfo().Assembly.FullName;
                if (assemblyName == OloClientAssemblyFullName)
                {
                    // The handler is passed as the message sender, and the duration and success
                    // flag are copied into the metric.
                    var metric = new ApiCallTimedMetric(method.DeclaringType, method, elapsedMilliseconds, successful);
                    messenger.Publish(new MetricMessage(handler, metric));
                    break;
                }
                frame--;
            }
        }
    }
}
