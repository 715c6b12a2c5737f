/*
 * Reads override settings from DynamoDB items, so that defaults can be replaced by stored values.
 * GetDocumentAsync fetches one item by partition key. The returned document, which may be null, is
 * then passed to GetBoolAsync, GetNumberAsync or GetStringAsync with an attribute name and a
 * default. Each getter returns the stored value when the attribute is present and convertible.
 * Otherwise it returns the default, so callers never see an exception from reading an attribute.
 * The only shared state is the DynamoDB client, which is created once per instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.DocumentModel;
using GARLEREX.Library.Helpers;

namespace GARLEREX.HuntTag.Services
{
    /// <summary>
    /// Dynamo Overrides
    /// </summary>
    public class DynamoDbOverrideConfiguration : IOverrideConfiguration
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public DynamoDbOverrideConfiguration()
        {
            // The client is built from the access key and secret key in Startup.AppOptions and the
            // region in App.AWSRegion, so those options must be populated before any instance is
            // constructed.
            _dynamoDBClient = new AmazonDynamoDBClient(Startup.AppOptions.AWSAccessKey,
                Startup.AppOptions.AWSSecretKey, App.AWSRegion);
        }
        #endregion


        /// <summary>
        /// _dynamoDBClient
        /// </summary>
        private readonly AmazonDynamoDBClient _dynamoDBClient;


        #region Implementation: Interface IOverrideConfiguration
        /// <summary>
        /// Gets the document async.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="partitionKey">The partition key.</param>
        /// <returns></returns>
        public async Task<Document?> GetDocumentAsync(string tableName, string partitionKey)
        {
            App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Reading Document From - Table: {0}, Partition Key: {1}", tableName, partitionKey));
            // Table.LoadTable asks the service for the table's description before the item read,
            // so every call to this method makes that request again.
            var table = Table.LoadTable(_dynamoDBClient, tableName);
            // A single key value is used as the partition key, so this suits tables with no sort
            // key. A missing item yields no document, and each getter below answers a null
            // document with its default.
            var document = await table.GetItemAsync(partitionKey);
            App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Read Document From - Table: {0}, Partition Key: {1}", tableName, partitionKey));

            return document;
        }

        /// <summary>
        /// Gets the bool async.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultOverride">if set to <c>true</c> [default override].</param>
        /// <returns></returns>
        public bool GetBoolAsync(Document? document, string attributeName, bool defaultOverride)
        {
            // Every exit path returns this variable: a null document, a missing attribute and a
            // caught exception all yield the caller's default.
            var returnValue = defaultOverride;


            try
            {
                if (document != null)
                {
                    // Membership is an exact string match against the item's attribute names, so
                    // "Enabled" and "enabled" are different attributes.
                    if (document.Keys.ToList().IndexOf(attributeName) >= 0)
                    {
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Reading Attribute Value - Attribute Name: {0}, Default: {1}", attributeName, defaultOverride));
                        // The stored entry is converted as a DynamoDB boolean. If that conversion
                        // throws, the catch block below returns the default instead.
                        returnValue = document[attributeName].AsDynamoDBBool().Value;
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Read Attribute Value - Attribute Name: {0}, Default: {1}", attributeName, defaultOverride));
                    }
                    else
                    {
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Attribute Name Not Found: {0}, Default: {1}", attributeName, defaultOverride));
                    }
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                // The exception is serialized to JSON and logged at debug level only; it is never
                // rethrown.
                App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Reading Attribute Value Failed - Attribute Name: {0}, Default: {1}, Exception: {2}", attributeName, defaultOverride, GeneralHelper.NewtonsoftJsonStringify(ex)));
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the number async.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultOverride">The default override.</param>
        /// <returns></returns>
        public int GetNumberAsync(Document? document, string attributeName, int defaultOverride)
        {
            // The default is kept unless the attribute is present and converts cleanly to an int.
            var returnValue = defaultOverride;

            try
            {
                if (document != null)
                {
                    if (document.Keys.ToList().IndexOf(attributeName) >= 0)
                    {
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Reading Attribute Value - Attribute Name: {0}, Default: {1}", attributeName, defaultOverride));
                        // The attribute is read as text and then parsed. For example, a stored 42
                        // becomes "42" and then 42. A stored "4.5", or a number beyond the int
                        // range, makes Convert.ToInt32 throw, and the catch below then returns the
                        // default.
                        returnValue = Convert.ToInt32(document[attributeName].AsString());
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Read Attribute Value - Attribute Name: {0}, Default: {1}", attributeName, defaultOverride));
                    }
                    else
                    {
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Attribute Name Not Found - Attribute Name: {0}, Default: {1}", attributeName, defaultOverride));
                    }
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                // Parse and lookup failures end here, are logged with the serialized exception and
                // fall back to the default.
                App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>(string.Format("Reading Attribute Value Failed - Attribute Name: {0}, Default: {1}, Exception: {2}", attributeName, defaultOverride, GeneralHelper.NewtonsoftJsonStringify(ex)));
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the string async.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultOverride">The default override.</param>
        /// <returns></returns>
        public string GetStringAsync(Document? document, string attributeName, string defaultOverride)
        {
            // The default is kept unless the attribute exists and reads as a string.
            var returnValue = defaultOverride;

            try
            {
                if (document != null)
                {
                    if (document.Keys.ToList().IndexOf(attributeName) >= 0)
                    {
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>("Reading Attribute Value - Attribute Name: " + attributeName + ", Default: " + defaultOverride);
                        // AsString returns the entry's text form, so a numeric attribute comes
                        // back as its digits rather than failing.
                        returnValue = document[attributeName].AsString();
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>("Read Attribute Value - Attribute Name: " + attributeName + ", Default: " + defaultOverride);
                    }
                    else
                    {
                        App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>("Attribute Name Not Found - Attribute Name: " + attributeName + ", Default: " + defaultOverride);
                    }
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogDebug<DynamoDbOverrideConfiguration>("Reading Attribute Value Failed - Attribute Name: " + attributeName + ", Default: " + defaultOverride + ", Exception: " + GeneralHelper.NewtonsoftJsonStringify(ex));
                // Failures are logged and swallowed here, and the caller receives the default
                // string unchanged.
                return returnValue;
            }
        }
        #endregion
    }
}
