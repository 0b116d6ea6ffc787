/*
 * Keeps values by key for a fixed time and up to an entry limit, judging every age against the
 * injected clock. Reads return null for a missing or expired key and remove an expired entry when
 * they find one. Writes first purge every expired entry, then evict the oldest entry if the cache
 * is full and the key is new, then store the value stamped with the current time.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace AppCore.Caching
{
    public class MemoryCache<TKey, TValue>
        where TValue : class
    {
        private readonly IClock _clock;
        private readonly TimeSpan _maxCacheDuration;
        private readonly int _entryLimit;

        private readonly ConcurrentDictionary<TKey, CacheItem<TValue>> _cache = new ConcurrentDictionary<TKey, CacheItem<TValue>>();

        public MemoryCache(IClock clock,
                           TimeSpan maxCacheDuration,
                           int entryLimit)
        {
            _clock = clock;
            _maxCacheDuration = maxCacheDuration;
            _entryLimit = entryLimit;
        }

        public TValue this[TKey key]
        {
            get
            {
                if (_cache.TryGetValue(key, out var cachedValue))
                {
                    // An entry exactly maxCacheDuration old still counts as fresh; it expires only
                    // once its age exceeds that span.
                    if (_clock.UtcTimeNow - cachedValue.Timestamp <= _maxCacheDuration)
                        return cachedValue.Item;

                    _cache.TryRemove(key, out cachedValue);
                }

                return null;
            }
            set
            {
                var expiredItems = _cache.Where(item => _clock.UtcTimeNow - item.Value.Timestamp > _maxCacheDuration);
                foreach (var expiredItem in expiredItems)
                    _cache.TryRemove(expiredItem.Key, out _);

                // Overwriting an existing key never evicts; e.g. with limit 2 holding A and B,
                // setting C removes whichever of them has the older timestamp.
                if (_cache.Count >= _entryLimit && !_cache.ContainsKey(key))
                    _cache.TryRemove(_cache.OrderBy(item => item.Value.Timestamp).First().Key, out _);

                var cacheItem = new CacheItem<TValue>(value, _clock.UtcTimeNow);
                _cache.AddOrUpdate(key, cacheItem, (_, __) => cacheItem);
            }
        }

        public void Clear()
        {
            _cache.Clear();
        }

        public void RemoveItem(TKey key)
        {
            _cache.TryRemove(key, out _);
        }

        private class CacheItem<T>
        {
            public T Item { get; private set; }
            public DateTime Timestamp { get; private set; }

            public CacheItem(T item, DateTime timestamp)
            {
                Item = item;
                Timestamp = timestamp;
            }
        }
    }
}
