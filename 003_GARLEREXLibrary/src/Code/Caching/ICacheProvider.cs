/*
 * Declares async string-keyed cache access for raw strings or class instances, each entry's expiry
 * set through DistributedCacheEntryOptions.
 */
using Microsoft.Extensions.Caching.Distributed;
using System.Threading.Tasks;

namespace GARLEREX.Library.Code.Caching
{
    public interface ICacheProvider
    {
        Task<string> GetFromCache(string key);

        /// <summary>
        /// T needs a parameterless constructor here, though SetCache only requires a class.
        /// </summary>
        Task<T> GetFromCache<T>(string key) where T : class, new();

        Task SetCache<T>(string key, T value, DistributedCacheEntryOptions options) where T : class;

        Task SetCache(string key, string value, DistributedCacheEntryOptions options);

        Task ClearCache(string key);
    }
}
