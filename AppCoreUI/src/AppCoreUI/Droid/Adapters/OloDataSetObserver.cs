/*
 * Forwards Android adapter data-set notifications to optional callbacks, so a caller can react to
 * changes or invalidation without subclassing DataSetObserver.
 */
using System;
using Android.Database;

namespace AppCoreUI.Droid.Adapters
{
    public class OloDataSetObserver : DataSetObserver
    {
        public Action OnDataSetChanged { get; set; }

        public Action OnDataSetInvalidated { get; set; }

        public override void OnChanged()
        {
            // The base handling runs first, and the callback is skipped when it is unset.
            base.OnChanged();
            OnDataSetChanged?.Invoke();
        }

        public override void OnInvalidated()
        {
            base.OnInvalidated();
            OnDataSetInvalidated?.Invoke();
        }
    }
}
