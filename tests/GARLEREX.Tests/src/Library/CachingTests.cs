using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;
using GARLEREX.Library.Code.Caching;
using GARLEREX.Library.Serialization;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Xunit;

namespace GARLEREX.Tests.Library
{
    public class CachingTests
    {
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

            await cache.SetCache("short", "lived", DateTimeOffset.UtcNow.AddMilliseconds(200));
            await Task.Delay(1000);
            Assert.Equal(string.Empty, await cache.GetCache("short"));
        }

        private class JsonCacheSerializer : ICacheSerializer<object>
        {
            public byte[] Serialize(object objectToSerialize) => JsonSerializer.SerializeToUtf8Bytes(objectToSerialize);
            public object Deserialize(byte[] arrayToDeserialize, Type actualType) => JsonSerializer.Deserialize(arrayToDeserialize, actualType);
        }

        [Fact]
        public void ACacheSerializerReadsAnEntryBackFromItsBytes()
        {
            var cache = new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()));
            var serializer = new JsonCacheSerializer();

            cache.Set("counts", serializer.Serialize(new Dictionary<string, int> { ["elk"] = 2 }));

            Assert.Equal(2, ((Dictionary<string, int>)serializer.Deserialize(cache.Get("counts"), typeof(Dictionary<string, int>)))["elk"]);
        }
    }
}
