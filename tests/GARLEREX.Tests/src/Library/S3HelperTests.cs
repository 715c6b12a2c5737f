/*
 * Round-trips objects through the library's S3 helper against a local S3-compatible endpoint:
 * writes, reads as bytes and as a string, and change detection by ETag. Every test creates its own
 * uniquely named bucket, so tests never see each other's objects.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using GARLEREX.Library.Helpers;
using Xunit;

namespace GARLEREX.Tests.Library
{
    /// <summary>Runs against moto_server, reached through AWS_ENDPOINT_URL (the test command starts it).</summary>
    public class S3HelperTests
    {
        private const string Id = "testing";
        private const string Secret = "testing";
        /// <summary>
        /// The same credentials and region are used both to create buckets and to call the helper,
        /// so buckets made here are visible to the helper.
        /// </summary>
        private static readonly RegionEndpoint Region = RegionEndpoint.USWest2;

        private static async Task<string> NewBucket()
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL")), "AWS_ENDPOINT_URL must point at moto_server");
            // A GUID in N format is hex digits with no hyphens, which keeps the name within
            // bucket-naming rules and unique per test.
            var bucket = "test-" + Guid.NewGuid().ToString("N");
            using var client = new AmazonS3Client(Id, Secret, Region);
            await client.PutBucketAsync(new PutBucketRequest { BucketName = bucket, BucketRegionName = Region.SystemName });
            return bucket;
        }

        [Fact]
        public async Task PutThenGetAsBytesAndString()
        {
            var bucket = await NewBucket();

            // The bucket is passed here with a trailing slash, while the next test passes it bare.
            // The write accepts both forms.
            Assert.True(await S3Helper.PutS3Object(Region, Id, Secret, bucket + "/", "help/en.txt", "hunting help"));

            var (found, bytes) = await S3Helper.GetS3ObjectAsBytesAsync(Region, bucket, "help/en.txt", Id, Secret);
            Assert.True(found);
            Assert.Equal("hunting help", Encoding.UTF8.GetString(bytes));
            Assert.Equal("hunting help", await S3Helper.GetS3ObjectAsStringAsync(Region, bucket, "help/en.txt", Id, Secret));

            // A missing key gives found as false and an empty array rather than an exception.
            var (missing, none) = await S3Helper.GetS3ObjectAsBytesAsync(Region, bucket, "help/none.txt", Id, Secret);
            Assert.False(missing);
            Assert.Empty(none);
        }

        [Fact]
        public async Task ETagCheckSaysWhenTheObjectChanged()
        {
            var bucket = await NewBucket();
            await S3Helper.PutS3Object(Region, Id, Secret, bucket, "Help.pdf", "version one");

            // With no known ETag (null), the object counts as updated, and its current ETag is
            // returned for the caller to keep for the next check.
            var (firstUpdated, etag) = await S3Helper.HasS3ObjectBeenUpdated(Region, bucket, "Help.pdf", null, Id, Secret);
            Assert.True(firstUpdated);
            Assert.False(string.IsNullOrEmpty(etag));

            var (unchanged, sameEtag) = await S3Helper.HasS3ObjectBeenUpdated(Region, bucket, "Help.pdf", etag, Id, Secret);
            // Passing the current ETag back reports no change and returns the same ETag.
            Assert.False(unchanged);
            Assert.Equal(etag, sameEtag);

            await S3Helper.PutS3Object(Region, Id, Secret, bucket, "Help.pdf", "version two");
            var (changed, newEtag) = await S3Helper.HasS3ObjectBeenUpdated(Region, bucket, "Help.pdf", etag, Id, Secret);
            Assert.True(changed);
            Assert.NotEqual(etag, newEtag);

            // For a key that doesn't exist, the helper reports true with an empty ETag.
            Assert.Equal((true, string.Empty), await S3Helper.HasS3ObjectBeenUpdated(Region, bucket, "Other.pdf", etag, Id, Secret));
        }
    }
}
