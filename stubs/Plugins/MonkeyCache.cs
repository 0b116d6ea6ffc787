// Stand-in for MonkeyCache (FileStore): a barrel that keeps each key as a JSON file, with its expiry, in a folder.
using System;
using System.IO;
using Newtonsoft.Json;

namespace MonkeyCache
{
    public interface IBarrel
    {
        T Get<T>(string key);

        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null);

        void Empty(params string[] key);
    }
}

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        readonly string _cacheDirectory;
        // As in MonkeyCache, one barrel is safe to use from several threads: a read never sees a half-written file.
        readonly object _lock = new object();

        Barrel(string cacheDirectory)
        {
            _cacheDirectory = cacheDirectory;
            Directory.CreateDirectory(cacheDirectory);
        }

        public static IBarrel Create(string cacheDirectory)
        {
            return new Barrel(cacheDirectory);
        }

        /// <summary>
        /// Default when the key was never added, was emptied or has expired.
        /// </summary>
        public T Get<T>(string key)
        {
            var path = PathFor(key);
            string text;
            lock (_lock)
            {
                if (!File.Exists(path))
                    return default(T);
                text = File.ReadAllText(path);
            }

            var item = JsonConvert.DeserializeObject<Item>(text);
            if (item.ExpirationDate <= DateTime.UtcNow)
                return default(T);

            return JsonConvert.DeserializeObject<T>(item.Contents);
        }

        /// <summary>
        /// An expiry past the calendar's end (TimeSpan.MaxValue) is kept as DateTime.MaxValue.
        /// </summary>
        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null)
        {
            var now = DateTime.UtcNow;
            var item = new Item
            {
                ExpirationDate = expireIn > DateTime.MaxValue - now ? DateTime.MaxValue : now + expireIn,
                ETag = eTag,
                Contents = JsonConvert.SerializeObject(data)
            };
            var text = JsonConvert.SerializeObject(item);
            lock (_lock)
                File.WriteAllText(PathFor(key), text);
        }

        public void Empty(params string[] key)
        {
            lock (_lock)
            {
                foreach (var k in key)
                    File.Delete(PathFor(k));
            }
        }

        string PathFor(string key) => Path.Combine(_cacheDirectory, key + ".json");

        class Item
        {
            public DateTime ExpirationDate { get; set; }

            public string ETag { get; set; }

            public string Contents { get; set; }
        }
    }
}
