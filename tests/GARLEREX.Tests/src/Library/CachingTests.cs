/*
 * Exercises CacheService over CacheProvider on an in-memory distributed cache, with a fresh cache
 * for each test so no keys leak between them. A cleared, absent or expired key reads back as an
 * empty string or an empty dictionary, never null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARLEREX.Library.Code.Caching;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Xunit;

namespace GARLEREX.Tests.Library
{
    public class CachingTests
    {
        /// <summary>
        /// Each call builds a new in-memory cache, so the tests share no state.
        /// </summary>
        private static CacheService NewService() =>
            new CacheService(new CacheProvider(new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()))));

        [Fact]
        public async Task SetThenGetReturnsStringsAndDictionariesUntilCleared()
        {
            var cache = NewService();
            var expiry = DateTimeOffset.UtcNow.AddMinutes(5);

            await cache.SetCache("name", "Elk", expiry);
            await cache.SetCache("counts", new Dictionary<string, int> { ["elk"] = 2, ["deer"] = 1 }, expiry);

            Assert.Equal("Elk", await cache.GetCache("name"));
            // The dictionary is stored under its own key and read back with its key and value
            // types given.
            var counts = await cache.GetCache<string, int>("counts");
            Assert.Equal(2, counts["elk"]);
            Assert.Equal(1, counts["deer"]);

            await cache.ClearCache("name");
            Assert.Equal(string.Empty, await cache.GetCache("name"));
        }

        [Fact]
        public async Task MissingOrExpiredKeysGiveEmptyValues()
        {
            var cache = NewService();

            Assert.Equal(string.Empty, await cache.GetCache("absent"));
            Assert.Empty(await cache.GetCache<string, int>("absent"));

            // The entry expires after 200 ms and the test waits a full second, so it must be gone
            // even allowing for timer slack.
            await cache.SetCache("short", "lived", DateTimeOffset.UtcNow.AddMilliseconds(200));
            await Task.Delay(1000);
            Assert.Equal(string.Empty, await cache.GetCache("short"));
        }
    }
}
