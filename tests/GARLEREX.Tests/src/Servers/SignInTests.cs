using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Amazon;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using GARLEREX.Library.Code.Services;
using GARLEREX.Shared;
using Xunit;

namespace GARLEREX.Tests.Servers
{
    /// <summary>The sign-in endpoint through the Cognito client stand-ins, as LoginManager calls them.</summary>
    [Collection("Servers")]
    public class SignInTests
    {
        private readonly ServerFixture _server;
        private readonly AmazonCognitoIdentityProviderClient _client = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), RegionEndpoint.USWest2);

        public SignInTests(ServerFixture server)
        {
            _server = server;
        }

        private Task<AuthFlowResponse> SignIn(string username, string password)
        {
            var config = _server.Config;
            var pool = new CognitoUserPool(config.UserPoolId, config.ClientId, _client, config.ClientSecret);
            var user = new CognitoUser(username, config.ClientId, pool, _client, config.ClientSecret);
            return user.StartWithSrpAuthAsync(new InitiateSrpAuthRequest { Password = password });
        }

        private Task<RespondToAuthChallengeResponse> AnswerCode(string username, string session, string code)
        {
            var cognito = new CognitoService(new CognitoOptions { appClientId = _server.Config.ClientId, secret = _server.Config.ClientSecret }, null);
            return _client.RespondToAuthChallengeAsync(new RespondToAuthChallengeRequest
            {
                ClientId = _server.Config.ClientId,
                Session = session,
                ChallengeName = ChallengeNameType.SMS_MFA,
                ChallengeResponses = new() { { "USERNAME", username }, { "SMS_MFA_CODE", code }, { "SECRET_HASH", cognito.SecretHash(username) } }
            });
        }

        private static string Claim(string token, string type)
        {
            return new JwtSecurityTokenHandler().ReadJwtToken(token).Payload[type] as string;
        }

        [Fact]
        public async Task PasswordGivesAnAccessTokenNamingTheUser()
        {
            var answer = await SignIn("hunter1", "Password1!");

            Assert.Null(answer.ChallengeName);
            Assert.Equal("hunter1", Claim(answer.AuthenticationResult.AccessToken, "username"));
            Assert.Equal("access", Claim(answer.AuthenticationResult.AccessToken, "token_use"));
            Assert.Equal("HS256", new JwtSecurityTokenHandler().ReadJwtToken(answer.AuthenticationResult.AccessToken).Header.Alg);
        }

        [Fact]
        public async Task WrongPasswordAndUnknownUserAreTheCognitoErrors()
        {
            await Assert.ThrowsAsync<NotAuthorizedException>(() => SignIn("hunter1", "wrong"));
            await Assert.ThrowsAsync<UserNotFoundException>(() => SignIn("nobody", "Password1!"));
        }

        [Fact]
        public async Task MfaUserGetsTheChallengeThenTokensForTheRightCode()
        {
            var challenge = await SignIn("mfauser", "Password2!");
            Assert.Equal(ChallengeNameType.SMS_MFA, challenge.ChallengeName);
            Assert.Null(challenge.AuthenticationResult);

            await Assert.ThrowsAsync<CodeMismatchException>(() => AnswerCode("mfauser", challenge.SessionID, "000000"));
            var answer = await AnswerCode("mfauser", challenge.SessionID, "123456");

            Assert.Equal("mfauser", Claim(answer.AuthenticationResult.AccessToken, "username"));
            await Assert.ThrowsAsync<NotAuthorizedException>(() => AnswerCode("mfauser", challenge.SessionID, "123456"));
        }
    }
}
