using System;

namespace AppCore.ViewModels.Annotations
{
    /// <summary>
    /// Marks a view model that starts out loaded: no loading state and no load-time metric.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DoesNotRequireLoadingAttribute : Attribute
    {
    }
}
