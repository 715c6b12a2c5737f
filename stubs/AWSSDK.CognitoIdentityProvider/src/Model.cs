// Stands in for the request and response models of AWSSDK.CognitoIdentityProvider that LoginManager uses.
using System.Collections.Generic;
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider.Model
{
    public class RespondToAuthChallengeRequest
    {
        public string ClientId { get; set; }
        public string Session { get; set; }
        public ChallengeNameType ChallengeName { get; set; }
        public Dictionary<string, string> ChallengeResponses { get; set; }
    }

    public class RespondToAuthChallengeResponse : AmazonWebServiceResponse
    {
        public ChallengeNameType ChallengeName { get; set; }
        public string Session { get; set; }
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    /// <summary>
    /// Unlike the SDK's, this has no IdToken, RefreshToken, ExpiresIn or TokenType.
    /// </summary>
    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
    }
}
