using System;

namespace AppCore.ViewModels.Annotations
{
    /// <summary>
    /// Marks a view model that closes itself when no user is signed in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class UserRequiredAttribute : Attribute
    {
    }
}
