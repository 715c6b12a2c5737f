/*
 * Gives callers a string-keyed cache that holds plain strings or dictionaries until an absolute
 * expiry time, passing every call on to an ICacheProvider. Each expiration value is turned into
 * DistributedCacheEntryOptions through SetAbsoluteExpiration. GetCacheException and
 * SetCacheException carry the offending key and build their message from it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GARLEREX.Library.Code.Caching
{
    public class CacheService : ICacheService
    {
        private readonly ICacheProvider _cacheProvider;

        public CacheService(ICacheProvider cacheProvider)
        {
            _cacheProvider = cacheProvider;
        }

        public async Task<string> GetCache(string key)
        {
            return await _cacheProvider.GetFromCache(key);
        }

        /// <summary>
        /// Reads the entry as a JSON dictionary; with CacheProvider, a missing key gives an empty
        /// dictionary rather than null.
        /// </summary>
        public async Task<Dictionary<TKey, TValue>> GetCache<TKey, TValue>(string key)
        {
            return await _cacheProvider.GetFromCache<Dictionary<TKey, TValue>>(key);
        }

        public async Task SetCache<TKey, TValue>(string key, Dictionary<TKey, TValue> value, DateTimeOffset expiration)
        {
            // Only absolute expiration is set, so the entry expires at the given moment however
            // often it is read.
            await _cacheProvider.SetCache(key, value, new DistributedCacheEntryOptions().SetAbsoluteExpiration(expiration));
        }

        public async Task SetCache(string key, string value, DateTimeOffset expiration)
        {
            var cacheEntryOptions = new DistributedCacheEntryOptions()
                .SetAbsoluteExpiration(expiration);

            await _cacheProvider.SetCache(key, value, cacheEntryOptions);
        }


        public async Task ClearCache(string key)
        {
            await _cacheProvider.ClearCache(key);
        }
    }

    public class GetCacheException : Exception
    {
        /// <summary>
        /// A null key is shown in the message as "Key Name NULL", while the Key property itself
        /// stays null.
        /// </summary>
        public GetCacheException(string key)
            : base($"There was a problem getting cache data for the Key: {key ?? $"Key Name NULL"}")

        {
            Key = key;
        }

        public string Key { get; set; }
    }

    public class SetCacheException : Exception
    {
        public SetCacheException(string key)
            : base($"There was a problem setting cache data for the Key: {key ?? $"Key Name NULL"}")

        {
            Key = key;
        }

        public string Key { get; set; }
    }
}
