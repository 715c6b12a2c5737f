/*
 * Fetches a DynamoDB Document by table and partition key, then reads bool, int or string
 * attributes from it, each with a caller-supplied default.
 */
using Amazon.DynamoDBv2.DocumentModel;
using System.Threading.Tasks;

namespace GARLEREX.HuntTag.Services;

public interface IOverrideConfiguration
{
    bool GetBoolAsync(Document document, string attributeName, bool defaultBool);
    int GetNumberAsync(Document document, string attributeName, int defaultOverride);
    string GetStringAsync(Document document, string attributeName, string defaultOverride);
    Task<Document> GetDocumentAsync(string tableName, string partitionKey);
}
