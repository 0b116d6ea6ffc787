using System;

namespace AppCore.ViewModels.Annotations
{
    /// <summary>
    /// Marks a view model that closes itself when there is no current basket.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BasketRequiredAttribute : Attribute
    {
    }
}
