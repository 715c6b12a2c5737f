// Stands in for CognitoUserPool, CognitoUser and the SRP sign-in of Amazon.Extensions.CognitoAuthentication.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;

namespace Amazon.Extensions.CognitoAuthentication
{
    public class CognitoUserPool
    {
        internal string PoolID { get; }

        /// <summary>
        /// Only poolID is kept here; the SDK's pool also keeps the client id, provider and secret.
        /// </summary>
        public CognitoUserPool(string poolID, string clientID, IAmazonCognitoIdentityProvider provider, string clientSecret = null)
        {
            PoolID = poolID;
        }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class AuthFlowResponse
    {
        internal AuthFlowResponse(string sessionID, ChallengeNameType challengeName, AuthenticationResultType authenticationResult)
        {
            SessionID = sessionID;
            ChallengeName = challengeName;
            AuthenticationResult = authenticationResult;
        }

        public string SessionID { get; }
        public ChallengeNameType ChallengeName { get; }
        public AuthenticationResultType AuthenticationResult { get; }
    }

    /// <summary>
    /// Signs in by sending username and password (no SRP exchange) to the sign-in endpoint of the
    /// client given, POST {endpoint}/cognito/initiate-auth.
    /// </summary>
    public class CognitoUser
    {
        private readonly string _userID;
        private readonly string _clientID;
        private readonly CognitoUserPool _pool;
        private readonly IAmazonCognitoIdentityProvider _provider;
        private readonly string _clientSecret;

        public CognitoUser(string userID, string clientID, CognitoUserPool pool, IAmazonCognitoIdentityProvider provider, string clientSecret = null)
        {
            _userID = userID;
            _clientID = clientID;
            _pool = pool;
            _provider = provider;
            _clientSecret = clientSecret;
        }

        public async Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest srpRequest)
        {
            if (srpRequest == null || string.IsNullOrEmpty(srpRequest.Password))
            {
                throw new ArgumentNullException(nameof(srpRequest), "Password required for authentication.");
            }

            var body = new
            {
                userPoolId = _pool.PoolID,
                clientId = _clientID,
                username = _userID,
                password = srpRequest.Password,
                secretHash = SecretHash()
            };
            // Casting to the stub's concrete client means any other IAmazonCognitoIdentityProvider
            // throws InvalidCastException here, while the SDK's CognitoUser works with any
            // implementation.
            var answer = await ((AmazonCognitoIdentityProviderClient)_provider).PostAsync("cognito/initiate-auth", body, default);
            return new AuthFlowResponse(answer.Session, answer.ChallengeName, answer.AuthenticationResult);
        }

        // Cognito's SECRET_HASH: Base64(HMAC-SHA256(key: client secret, message: username + client id)).
        private string SecretHash()
        {
            if (string.IsNullOrEmpty(_clientSecret))
            {
                return null;
            }
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_clientSecret));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(_userID + _clientID)));
        }
    }
}
