/*
 * Describes one view model load as a viewmodel_loads metric, tagged with the view model type and
 * whether loading succeeded.
 */
using System;
using System.Collections.Generic;

namespace AppCore.Instrumentation.Metrics
{
    internal class ViewModelLoadTimeMetric : TimedMetricBase
    {
        readonly Type _viewModelType;
        readonly bool _successful;
        readonly IList<string> _tags;

        public ViewModelLoadTimeMetric(Type viewModelType, long elapsedMilliseconds, bool successful) : base(elapsedMilliseconds)
        {
            _viewModelType = viewModelType;
            _successful = successful;
            // For a view model type named MenuViewModel that loaded, the tags are
            // type:MenuViewModel and successful:True; the bool prints as True or False.
            _tags = new List<string>
            {
                "type:" + _viewModelType.Name,
                $"successful:{successful}",
            };
        }

        public override string ToString() => $"[ViewModelLoadMetric: TimeOccurredUtc={TimeOccurredUtc} ViewModelType={_viewModelType}, ElapsedMilliseconds={ElapsedMilliseconds}, Successful={_successful}]";

        public override string KeyName => "viewmodel_loads";

        public override IEnumerable<string> Tags => _tags;
    }
}
