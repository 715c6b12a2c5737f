/*
 * Declares async string-keyed caching of raw strings or whole dictionaries, each entry given an
 * absolute expiration as a DateTimeOffset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GARLEREX.Library.Code.Caching
{
    public interface ICacheService
    {
        Task<string> GetCache(string key);

        Task<Dictionary<TKey, TValue>> GetCache<TKey, TValue>(string key);

        Task SetCache<TKey, TValue>(string key, Dictionary<TKey, TValue> value, DateTimeOffset expiration);

        Task SetCache(string key, string value, DateTimeOffset expiration);

        Task ClearCache(string key);
    }
}
