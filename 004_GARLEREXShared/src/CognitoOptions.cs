/*
 * Holds five string settings, each null until assigned and not validated here.
 */
namespace GARLEREX.Shared
{
    public class CognitoOptions
    {
        public string scope { get; set; }
        public string appClientId { get; set; }
        public string secret { get; set; }
        public string region { get; set; }
        public string userPoolId { get; set; }
    }
}
