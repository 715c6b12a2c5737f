/*
 * Holds four string settings for token authentication, each null until assigned and unchecked
 * here.
 */
namespace GARLEREX.Shared
{
    public class TokenAuthenticationOptions
    {
        public string JWTEncryptionKey { get; set; }
        public string TokenName { get; set; }
        public string ValidIssuer { get; set; }
        public string ValidAudience { get; set; }
    }
}
