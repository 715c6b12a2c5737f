/*
 * Tests CognitoService against tokens signed in the test. A 2048-bit RSA key plays the pool's
 * signing key, and its public half is published under two key ids, so a token signed with it
 * verifies under either id. Token builds and signs a JWT, then writes and reads it back, so the
 * service receives a parsed token as it would from a response. The checks cover the secret hash,
 * reading the username, which tokens ValidateResponse accepts, and that SignInUser waits for the
 * sign-in.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using GARLEREX.Library.Code.Services;
using GARLEREX.Shared;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace GARLEREX.Tests.Library
{
    public class CognitoServiceTests
    {
        private static readonly CognitoOptions Options = new CognitoOptions
        {
            appClientId = "client-1", secret = "client-secret", region = "us-west-2", userPoolId = "us-west-2_pool"
        };

        /// <summary>
        /// The issuer is formed from the region and user pool id in Options, which ValidateResponse
        /// is expected to require.
        /// </summary>
        private const string Issuer = "https://cognito-idp.us-west-2.amazonaws.com/us-west-2_pool";

        private static readonly RSA PoolKey = RSA.Create(2048);

        /// <summary>
        /// Only the public modulus and exponent are exported, Base64Url-encoded as a JWK expects.
        /// </summary>
        private static JWKSOptions Jwk(string kid)
        {
            var key = PoolKey.ExportParameters(false);
            return new JWKSOptions { kid = kid, kty = "RSA", n = Base64UrlEncoder.Encode(key.Modulus), e = Base64UrlEncoder.Encode(key.Exponent) };
        }

        private static readonly CognitoService Service = new CognitoService(Options, new List<JWKSOptions> { Jwk("key-1"), Jwk("key-2") });

        /// <summary>
        /// The token became valid an hour ago, so a negative expiresInMinutes gives one that has
        /// already expired; another signer with a known kid gives a bad signature.
        /// </summary>
        private static JwtSecurityToken Token(string use, string kid = "key-1", string issuer = Issuer, string audience = "client-1", int expiresInMinutes = 30, RSA signer = null)
        {
            var key = new RsaSecurityKey(signer ?? PoolKey) { KeyId = kid };
            var claims = new List<Claim> { new Claim("token_use", use), new Claim("cognito:username", "hunter1") };
            var token = new JwtSecurityToken(issuer, audience, claims, DateTime.UtcNow.AddMinutes(-60), DateTime.UtcNow.AddMinutes(expiresInMinutes),
                new SigningCredentials(key, SecurityAlgorithms.RsaSha256));
            return new JwtSecurityTokenHandler().ReadJwtToken(new JwtSecurityTokenHandler().WriteToken(token));
        }

        [Fact]
        public void SecretHashIsHmacOfUsernameAndClientId()
        {
            // The HMAC key is the client secret, and the message is the username followed directly
            // by the client id: "hunter1" + "client-1".
            var expected = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes("client-secret"))
                .ComputeHash(Encoding.UTF8.GetBytes("hunter1client-1")));

            Assert.Equal(expected, Service.SecretHash("hunter1"));
        }

        [Fact]
        public void UsernameIsReadFromTheIdToken()
        {
            var idToken = new JwtSecurityTokenHandler().WriteToken(Token("id"));

            // The username comes from the cognito:username claim inside the id token passed as the
            // idToken claim.
            Assert.Equal("hunter1", Service.GetUsername(new[] { new Claim("idToken", idToken) }));
        }

        [Fact]
        public void ValidateResponseAcceptsOnlyKnownKeysLiveTokensOurIssuerAndClient()
        {
            Assert.True(Service.ValidateResponse(Token("id"), false, Token("access", kid: "key-2")));
            // Passing true as the second argument allows a missing id token as long as the access
            // token is valid.
            Assert.True(Service.ValidateResponse(null, true, Token("access")));

            Assert.False(Service.ValidateResponse(Token("id", kid: "unknown"), false, Token("access")));
            Assert.False(Service.ValidateResponse(Token("id"), false, Token("access", expiresInMinutes: -5)));
            Assert.False(Service.ValidateResponse(Token("id", issuer: "https://elsewhere"), false, Token("access")));
            Assert.False(Service.ValidateResponse(Token("id", audience: "other-client"), false, Token("access")));
            // A token whose token_use is "refresh" is refused in the access token's place.
            Assert.False(Service.ValidateResponse(Token("id"), false, Token("refresh")));
        }

        [Fact]
        public void ValidateResponseRejectsATokenSignedWithAnotherKey()
        {
            // The kid is known, but the signature comes from a fresh key, so verification fails.
            Assert.False(Service.ValidateResponse(Token("id"), false, Token("access", signer: RSA.Create(2048))));
        }

        [Fact]
        public void ValidateResponseRejectsAMissingIdTokenUnlessAllowed()
        {
            Assert.False(Service.ValidateResponse(null, false, Token("access")));
        }

        /// <summary>
        /// Only SignInAsync is implemented, and every other call throws, so an unexpected use fails
        /// the test.
        /// </summary>
        private class RecordingAuthentication : IAuthenticationService
        {
            public ClaimsPrincipal SignedIn;
            /// <summary>
            /// The 10 ms delay before recording means SignedIn is set only if SignInUser awaits
            /// this task before returning.
            /// </summary>
            public async Task SignInAsync(HttpContext context, string scheme, ClaimsPrincipal principal, AuthenticationProperties properties) { await Task.Delay(10); SignedIn = principal; }
            public Task<AuthenticateResult> AuthenticateAsync(HttpContext context, string scheme) => throw new NotSupportedException();
            public Task ChallengeAsync(HttpContext context, string scheme, AuthenticationProperties properties) => throw new NotSupportedException();
            public Task ForbidAsync(HttpContext context, string scheme, AuthenticationProperties properties) => throw new NotSupportedException();
            public Task SignOutAsync(HttpContext context, string scheme, AuthenticationProperties properties) => throw new NotSupportedException();
        }

        [Fact]
        public async Task SignInUserIsDoneWhenItsTaskIs()
        {
            var authentication = new RecordingAuthentication();
            var context = new DefaultHttpContext { RequestServices = new ServiceCollection().AddSingleton<IAuthenticationService>(authentication).BuildServiceProvider() };

            await Service.SignInUser(context, "id", "access", "refresh");

            // The signed-in principal must carry the access token as its accessToken claim.
            Assert.Equal("access", authentication.SignedIn?.FindFirst("accessToken")?.Value);
        }
    }
}
