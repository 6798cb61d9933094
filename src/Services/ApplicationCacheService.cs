/*
 * A cache over IMemoryCache, registered as a singleton and shared by all requests. Values go in
 * with an absolute lifetime and come back by key, and CacheKey holds the key formats.
 */
using System;
using Microsoft.Extensions.Caching.Memory;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// How long a cached value lives.
    /// </summary>
    public enum ApplicationCacheEvictionRule
    {
        Short
    }

    /// <summary>
    /// The formats of the application cache's keys.
    /// </summary>
    public class CacheKey
    {
        /// <summary>
        /// This is a composite format string: filling {0} with 5 through string.Format gives
        /// EdgeDriveRootGUID_5.
        /// </summary>
        public string EDGE_DRIVE_ROOT_GUID { get; } = "EdgeDriveRootGUID_{0}";
    }

    /// <summary>
    /// The program's cache of values shared between requests.
    /// </summary>
    public interface IApplicationCacheService
    {
        CacheKey CacheKey { get; }
        bool TryGet(string key, out object value);
        bool TryGet(string key, out string value);
        void Set(string key, object value, ApplicationCacheEvictionRule rule);
        void Set(string key, object value, int seconds);
    }

    /// <summary>
    /// IApplicationCacheService on the program's IMemoryCache.
    /// </summary>
    public class ApplicationCacheService : IApplicationCacheService
    {
        private const int ShortEvictionSeconds = 60;

        private readonly IMemoryCache cache;

        public CacheKey CacheKey { get; } = new CacheKey();

        public ApplicationCacheService(IMemoryCache cache)
        {
            this.cache = cache;
        }

        public bool TryGet(string key, out object value)
        {
            return cache.TryGetValue(key, out value);
        }

        public bool TryGet(string key, out string value)
        {
            object cached;
            bool found = cache.TryGetValue(key, out cached);
            // An entry stored as a non-string still returns true but with value null, so callers
            // must check the value as well as the result.
            value = cached as string;
            return found;
        }

        public void Set(string key, object value, ApplicationCacheEvictionRule rule)
        {
            // The rule is never inspected, so every rule, Short being the only one, means a
            // 60-second lifetime.
            Set(key, value, ShortEvictionSeconds);
        }

        public void Set(string key, object value, int seconds)
        {
            // This TimeSpan overload sets an absolute expiration counted from now, so reading an
            // entry does not extend it.
            cache.Set(key, value, TimeSpan.FromSeconds(seconds));
        }
    }
}
