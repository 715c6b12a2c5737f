/*
 * Holds the HTTP authorization header name and the Bearer scheme keyword.
 */
namespace GARLEREX.Library.Code
{
    public struct MagicStrings
    {
        public const string HttpAuthorizationKey = "authorization";
        public const string HttpBearerKey = "Bearer";
    }
}
