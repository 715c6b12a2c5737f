/*
 * Declares a synchronous string-keyed cache of one class type, with optional millisecond expiry
 * and all entries returned by key.
 */
using System.Collections.Generic;

namespace GARLEREX.Library.Code.Caching
{
    public interface IMemoryCacheProvider<T> where T : class, new()
    {
        void ClearCache(string key);
        T GetFromCache(string key);
        void SetCache(string key, T value);
        void SetCache(string key, T value, int milliseconds);
        Dictionary<string, T> GetAll();
    }
}
