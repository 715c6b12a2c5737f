/*
 * Stores and reads distributed cache entries as strings. Typed values are turned into JSON on
 * write and back into objects on read, and a missing key is mapped to an empty string or a new
 * default instance instead of null.
 */
using Microsoft.Extensions.Caching.Distributed;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace GARLEREX.Library.Code.Caching
{
    public class CacheProvider : ICacheProvider
  {

    private IDistributedCache _cache;

    public CacheProvider(IDistributedCache cache)
    {
      _cache = cache;
    }

    /// <summary>
    /// A missing or expired key returns string.Empty, so callers cannot tell it apart from a stored
    /// empty string.
    /// </summary>
    public async Task<string> GetFromCache(string key)
    {
      string retVal = await _cache.GetStringAsync(key);
      return retVal == null ? string.Empty : retVal;
    }

    /// <summary>
    /// A missing key yields new T() rather than null. A stored value that is not valid JSON for T
    /// makes JsonSerializer throw.
    /// </summary>
    public async Task<T> GetFromCache<T>(string key) where T : class, new()
    {
      var cacheItem = await _cache.GetStringAsync(key);

      return cacheItem == null
      ? new T()
      : JsonSerializer.Deserialize<T>(cacheItem);
    }

    public async Task SetCache<T>(string key, T value, DistributedCacheEntryOptions options)
        where T : class

    {
      // A null value is stored as the JSON text null and later reads back as null rather than as
      // new T().
      var cacheValue = JsonSerializer.Serialize(value);

      await _cache.SetStringAsync(key, cacheValue, options); //we call set string instead of object, because the cache will be other applications, strings are not specific to this one application and are your least common denominators. and not platform specific
    }

    public async Task SetCache(string key, string value, DistributedCacheEntryOptions options)
    {
      await _cache.SetStringAsync(key, value, options); //we call set string instead of object, because the cache will be other applications, strings are not specific to this one application and are your least common denominators. and not platform specific
    }
        public async Task ClearCache(string key)
        {
            await _cache.RemoveAsync(key);
        }


    }
}
