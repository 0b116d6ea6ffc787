/*
 * Describes one timed API call as an api_calls metric, tagged with the type and method called and
 * whether the call succeeded.
 */
using MibeRex;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AppCore.Instrumentation.Metrics
{
    public class ApiCallTimedMetric : TimedMetricBase
    {
        readonly Type _sourceType;
        readonly MethodBase _method;
        readonly bool _successful;
        readonly IList<string> _tags;

        /// <summary>
        /// sourceType and method must be non-null, because both the tag list and ToString
        /// dereference them.
        /// </summary>
        public ApiCallTimedMetric(Type sourceType, MethodBase method, long elapsedMilliseconds, bool successful) : base(elapsedMilliseconds)
        {
            _sourceType = sourceType;
            _method = method;
            _successful = successful;
            // For example, a successful call yields tags "call:MellaniaClient_LogMetrics" and
            // "successful:True".
            _tags = new List<string>
            {
                "call:" + _sourceType.Name + "_" + _method.Name,
                $"successful:{successful}",
            };
        }

        public override string ToString() =>
            $"[ApiCallMetric: TimeOccurredUtc={TimeOccurredUtc} SourceType={_sourceType.Name}, Method={_method.Name}, ElapsedMilliseconds={ElapsedMilliseconds}, Successful={_successful}]";

        public override string KeyName => "api_calls";

        public override IEnumerable<string> Tags => _tags;

        /// <summary>
        /// True only when the source is exactly MellaniaClient, not a subclass, and the method name
        /// is LogMetrics. MetricService uses it to skip batches made solely of its own upload
        /// calls.
        /// </summary>
        internal bool IsLogMetricsCall => _sourceType == typeof(MellaniaClient) && _method.Name == nameof(IMellaniaClient.LogMetrics);
    }
}
