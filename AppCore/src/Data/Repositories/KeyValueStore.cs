/*
 * Persists values in a MonkeyCache barrel under the StoreKey's name, such as "CurrentUser", and
 * times every Get, Remove and Store call. Each call runs inside a MetricTimer whose factory builds
 * a DatabaseTimedMetric named after the method and key, for example "Get_CurrentUser".
 */
using System;
using AppCore.Instrumentation;
using AppCore.Instrumentation.Metrics;
using MonkeyCache;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using static AppCore.Data.Entities.KeyValuePair;

namespace AppCore.Data.Repositories
{
    public class KeyValueStore : IKeyValueStore
    {
        readonly IMvxJsonConverter _jsonConverter;
        readonly IMvxMessenger _messenger;
        readonly IBarrel _barrel;

        public KeyValueStore(IBarrel cache, IMvxJsonConverter jsonConverter, IMvxMessenger messenger)
        {
            _barrel = cache;
            _jsonConverter = jsonConverter;
            _messenger = messenger;
        }

        public T Get<T>(StoreKey key)
        {
            // The timer is disposed when the using block ends, including when the barrel call
            // throws.
            using (StartTimer(nameof(Get), key))
            {
                return _barrel.Get<T>($"{key}");
            }
        }

        public void Remove(StoreKey key)
        {
            using (StartTimer(nameof(Remove), key))
            {
                // Empty clears only the entry stored under this key's name.
                _barrel.Empty($"{key}");
            }
        }

        public void Store<T>(StoreKey key, T value)
        {
            using (StartTimer(nameof(Store), key))
            {
                _barrel.Add<T>($"{key}", value, TimeSpan.MaxValue);
            }
        }

        MetricTimer StartTimer(
            string methodName, StoreKey key)
            => new MetricTimer(_messenger, elapsedMilliseconds => new DatabaseTimedMetric(GetType(), $"{methodName}_{key}", elapsedMilliseconds));
    }
}
