/*
 * Reads and writes Amazon S3 objects for callers that pass a region and, optionally, an access key
 * pair. Every operation creates its own client through GetS3Client and disposes it, and strips
 * slashes from bucket names with CleanBucketName. Writes go through PutObjectAsync. Reads build a
 * one-hour presigned GET URL and download it with HttpClient. HasS3ObjectBeenUpdated compares a
 * caller-held ETag with the current one and returns the current ETag for the next call.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace GARLEREX.Library.Helpers
{
    public static class S3Helper
    {
        /// <summary>
        /// Returns true once PutObjectAsync completes; any SDK or network exception reaches the
        /// caller. content is sent as the body text under contentType, which defaults to
        /// text/plain.
        /// </summary>
        public static async Task<bool> PutS3Object(RegionEndpoint region, string awsClientId, string awsClientSecret, 
            string bucket, string key, string content, string contentType = @"text/plain")
        {
            try
            {
                using var client = GetS3Client(region, awsClientId, awsClientSecret);
                var request = new PutObjectRequest()
                { 
                    BucketName = CleanBucketName(bucket), 
                    Key = key, 
                    ContentBody = content,
                    ContentType = contentType //Override Content Type
                };
                var response = await client.PutObjectAsync(request);
            }
            catch (AmazonS3Exception)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// Removes every forward and back slash, so "reports/" becomes "reports". Cleaning an
        /// already cleaned name changes nothing, so the read paths can clean the same name twice.
        /// </summary>
        private static string CleanBucketName(string bucketName) => bucketName.Replace("/", string.Empty).Replace(@"\", string.Empty);

        /// <summary>
        /// Returns (true, bytes) on success. A download failure whose message contains "404" gives
        /// (false, empty array) instead of throwing. Every other error reaches the caller.
        /// </summary>
        public static async Task<(bool, byte[])> GetS3ObjectAsBytesAsync(RegionEndpoint region, string bucketName,
            string objectName, string awsClientId = "", string awsClientSecret = "")
        {
            var client = GetS3Client(region, awsClientId, awsClientSecret);
            try
            {

                // Get Pre-Signed Url
                var presignedUrl = GetPresignedUrl(region, awsClientId, awsClientSecret, CleanBucketName(bucketName), objectName);

                // Read Object Into Byte Array
                using var httpClient = new HttpClient();
                var fileBytes = await httpClient.GetByteArrayAsync(presignedUrl);

                return (true, fileBytes);
            }
            catch (HttpRequestException re)
            {
                if (re.Message.Contains("404"))
                {
                    return (false, new byte[0]);
                }
                throw;
            }
            catch (AmazonS3Exception)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// With both credentials empty, the client uses the SDK's default credential sources. The
        /// URL expires one hour after it is made, and the read methods use it straight away.
        /// </summary>
        private static string GetPresignedUrl(RegionEndpoint region, string awsAccessKeyId, string awsSecretAccessKey, string bucket, string objectKey)
        {
            IAmazonS3 client = null;
            try
            {
                // The SDK signs every request, presigned URLs included, with Signature Version 4.
                client = GetS3Client(region, awsAccessKeyId, awsSecretAccessKey);

                if (client == null)
                    return string.Empty;

                var request = new GetPreSignedUrlRequest()
                {
                    BucketName = CleanBucketName(bucket),
                    Key = objectKey,
                    Expires = DateTime.UtcNow.AddHours(1),
                    Verb = HttpVerb.GET
                };
                return client.GetPreSignedURL(request);
            }
            catch (AmazonS3Exception)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// Unlike the byte variant, a missing object is not turned into a result. The
        /// HttpRequestException from GetStringAsync reaches the caller.
        /// </summary>
        public static async Task<string> GetS3ObjectAsStringAsync(RegionEndpoint region, string bucketName, 
            string objectName, string awsClientId = "", string awsClientSecret = "")
        {
            var client = GetS3Client(region, awsClientId, awsClientSecret);
            try
            {

                // Get Pre-Signed Url
                var presignedUrl = GetPresignedUrl(region, awsClientId, awsClientSecret, CleanBucketName(bucketName), objectName);

                // Get Object
                using var httpClient = new HttpClient();
                return await httpClient.GetStringAsync(presignedUrl);
            }
            catch (AmazonS3Exception)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                client?.Dispose();
            }

        }

        /// <summary>
        /// Determines if the S3 Object has changed by comparing the etag
        /// If an etag is not supplied it will always indicate the S3 Object was
        /// upated
        /// </summary>
        /// <param name="region"></param>
        /// <param name="bucket"></param>
        /// <param name="objectName"></param>
        /// <param name="etag"></param>
        /// <param name="awsClientId"></param>
        /// <param name="awsClientSecret"></param>
        /// <returns></returns>
        public static async Task<(bool, string)> HasS3ObjectBeenUpdated(RegionEndpoint region, string bucket, string objectName,
            string etag, string awsClientId = "", string awsClientSecret = "")
        {
            var client = GetS3Client(region, awsClientId, awsClientSecret);
            try
            {
                // A prefix listing returns every key that starts with objectName, so the loop
                // still has to find the exact key.
                var request = new ListObjectsV2Request()
                {
                    BucketName = CleanBucketName(bucket),
                    Prefix = objectName
                };
                var response = await client.ListObjectsV2Async(request);

                // The SDK leaves S3Objects null when nothing matches the prefix.
                foreach (var s3Object in response.S3Objects ?? new List<S3Object>())
                {
                    // Keys match case-insensitively. With etag "abc" and a current ETag "abc" the
                    // result is (false, "abc"); with etag "old" it is (true, "abc").
                    if (s3Object.Key.ToLowerInvariant() == objectName.ToLowerInvariant())
                    {
                        if (!string.IsNullOrEmpty(etag))
                        {
                            return (etag != s3Object.ETag, s3Object.ETag);
                        }
                        etag = s3Object.ETag;
                        return (true, etag);
                    }
                }
                // When no key matches exactly, the method reports an update with an empty ETag.
                return (true, string.Empty);
            }
            catch (AmazonS3Exception)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                client?.Dispose();
            }
        }

        private static AmazonS3Client GetS3Client(RegionEndpoint region, string awsClientId, string awsClientSecret)
        {
            AmazonS3Client client = null;
            // The key pair is used only when both values are non-empty. Otherwise the region-only
            // constructor falls back to the SDK's default credential chain.
            if (!string.IsNullOrEmpty(awsClientId) && !string.IsNullOrEmpty(awsClientSecret))
            {
                client = new AmazonS3Client(awsClientId, awsClientSecret, region);
            }
            else
            {
                client = new AmazonS3Client(region);
            }
            if (client == null)
            {
                throw new ArgumentNullException(nameof(IAmazonS3), @"EXCEPTION: The AmazonS3Client could not be created.");
            }
            return client;
        }
    }
}
