/*
 * Shares values through the static Default instance, which holds a single dictionary. Every read
 * and write locks on that dictionary, so calls from different threads never interleave.
 */
using System.Collections.Generic;

namespace Dorridex.Services
{
    /// <summary>
    /// In-memory values handed from one page to the next, by the keys in Constants.CacheKeys.
    /// </summary>
    public class DataCacheService
    {
        readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        public static DataCacheService Default { get; } = new DataCacheService();

        /// <summary>
        /// Overwrites any earlier value stored under the same key.
        /// </summary>
        public void AddToCache<T>(string key, T value)
        {
            lock (_cache)
                _cache[key] = value;
        }

        public T GetFromCache<T>(string key)
        {
            // A missing key and a value of another type both give default(T). For example, an int
            // stored under a key and read as string returns null.
            lock (_cache)
                return _cache.TryGetValue(key, out var value) && value is T typed ? typed : default(T);
        }

        public void RemoveFromCache(string key)
        {
            lock (_cache)
                _cache.Remove(key);
        }

        public bool IsInCache(string key)
        {
            lock (_cache)
                return _cache.ContainsKey(key);
        }
    }
}
