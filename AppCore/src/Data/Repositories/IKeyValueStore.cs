/*
 * Typed get, store and remove of values addressed by KeyValuePair.StoreKey.
 */
using AppCore.Data.Entities;

namespace AppCore.Data.Repositories
{
    public interface IKeyValueStore
    {
        T Get<T>(KeyValuePair.StoreKey key);
        void Store<T>(KeyValuePair.StoreKey key, T value);
        void Remove(KeyValuePair.StoreKey key);
    }
}
