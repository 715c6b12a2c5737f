/*
 * Holds an API response's status code, headers, string body and a flag saying whether the body is
 * Base64 encoded.
 */
namespace GARLEREX.HuntTag.Services
{
    public class APIResponseMessageRoot
    {
        public int statusCode { get; set; }
        public Headers headers { get; set; }
        public string body { get; set; }
        public bool isBase64Encoded { get; set; }
    }
}
