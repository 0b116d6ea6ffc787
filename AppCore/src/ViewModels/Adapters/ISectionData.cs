/*
 * One list section with change notification: visibility, section object, item count, positional
 * access, predicate search and a nullable index lookup.
 */
using System;
using System.ComponentModel;

namespace AppCore.ViewModels.Adapters
{
    public interface ISectionData : INotifyPropertyChanged
    {
        bool Visible { get; set; }

        object Section { get; set; }

        int ItemCount { get; }

        object GetItemAt(int index);

        object GetItemWhere(Func<object, bool> where);

        int? IndexOf(object item);
    }
}
