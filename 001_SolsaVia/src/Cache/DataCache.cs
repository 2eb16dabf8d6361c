using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace SolsaVia.Cache
{
    /// <summary>
    /// In-memory cache of service results for one app and environment. An entry lives until the
    /// "CacheExpireAt" the server's headers gave it, or for the time the caller asks for.
    /// </summary>
    public class DataCache
    {
        public static readonly TimeSpan DefaultCacheTime = TimeSpan.FromMinutes(5);

        private readonly ConcurrentDictionary<string, (JObject Value, DateTime ExpireAt)> _entries =
            new ConcurrentDictionary<string, (JObject, DateTime)>();

        public DataCache(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The UTC time until which the response may be kept: now plus Cache-Control max-age, else
        /// the Expires header, else null. no-cache and no-store give now.
        /// </summary>
        public static DateTime? GetCacheExpiry(HttpResponseMessage response)
        {
            var cacheControl = response.Headers.CacheControl;
            if (cacheControl != null && (cacheControl.NoCache || cacheControl.NoStore))
                return DateTime.UtcNow;
            if (cacheControl?.MaxAge != null)
                return DateTime.UtcNow + cacheControl.MaxAge.Value;
            return response.Content?.Headers.Expires?.UtcDateTime;
        }

        /// <summary>
        /// Returns the live entry for key, or runs fetch and keeps its result. forceRefresh always
        /// fetches. A failed fetch throws and keeps the old entry.
        /// </summary>
        public async Task<JObject> QueryCache(string key, TimeSpan cacheTime, Func<Task<JObject>> fetch, bool forceRefresh)
        {
            if (!forceRefresh && _entries.TryGetValue(key, out var entry) && entry.ExpireAt > DateTime.UtcNow)
                return entry.Value;

            var value = await fetch().ConfigureAwait(false);
            var expireAt = value?["CacheExpireAt"]?.ToObject<DateTime?>()?.ToUniversalTime() ?? DateTime.UtcNow + cacheTime;
            _entries[key] = (value, expireAt);
            return value;
        }

        public void Clear() => _entries.Clear();
    }
}
