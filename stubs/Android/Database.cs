// Stand-in for Android.Database.DataSetObserver: the base an adapter's observers derive from; its callbacks do nothing by themselves.
namespace Android.Database
{
    public abstract class DataSetObserver
    {
        public virtual void OnChanged()
        {
        }

        public virtual void OnInvalidated()
        {
        }
    }
}
