/*
 * Describes one timed repository call as a database_calls metric with a single call tag.
 */
using System;
using System.Collections.Generic;

namespace AppCore.Instrumentation.Metrics
{
    internal class DatabaseTimedMetric : TimedMetricBase
    {
        readonly Type _repositoryType;
        readonly string _methodName;
        readonly IList<string> _tags;

        public DatabaseTimedMetric(Type repositoryType, string methodName, long elapsedMilliseconds) : base(elapsedMilliseconds)
        {
            _repositoryType = repositoryType;
            _methodName = methodName;
            // For example, a repository type named OrderRepository and a method GetAll give the
            // tag call:OrderRepository_GetAll.
            _tags = new List<string>
            {
                "call:" + _repositoryType.Name + "_" + _methodName,
            };
        }

        /// <summary>
        /// ToString prints the full Type, including its namespace, while the tag uses only the
        /// short Name.
        /// </summary>
        public override string ToString() =>
            $"[RepositoryMetric: TimeOccurredUtc={TimeOccurredUtc} RepositoryType={_repositoryType}, MethodName={_methodName}, ElapsedMilliseconds={ElapsedMilliseconds}]";

        public override string KeyName => "database_calls";

        public override IEnumerable<string> Tags => _tags;
    }
}
