/*
 * Marks a class, at most once; the attribute carries no data.
 */
using System;

namespace AppCore.Annotations
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HideBasketAttribute : Attribute
    {
    }
}
