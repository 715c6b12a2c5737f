using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using GARLEREX.Library.Code.Services;
using GARLEREX.Shared;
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

        private const string Issuer = "https://cognito-idp.us-west-2.amazonaws.com/us-west-2_pool";

        private static readonly CognitoService Service =
            new CognitoService(Options, new List<JWKSOptions> { new JWKSOptions { kid = "key-1" }, new JWKSOptions { kid = "key-2" } });

        private static JwtSecurityToken Token(string use, string kid = "key-1", string issuer = Issuer, string audience = "client-1", int expiresInMinutes = 30)
        {
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("a-signing-key-of-at-least-32-bytes!!")) { KeyId = kid };
            var claims = new List<Claim> { new Claim("token_use", use), new Claim("cognito:username", "hunter1") };
            var token = new JwtSecurityToken(issuer, audience, claims, DateTime.UtcNow.AddMinutes(-60), DateTime.UtcNow.AddMinutes(expiresInMinutes),
                new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().ReadJwtToken(new JwtSecurityTokenHandler().WriteToken(token));
        }

        [Fact]
        public void SecretHashIsHmacOfUsernameAndClientId()
        {
            var expected = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes("client-secret"))
                .ComputeHash(Encoding.UTF8.GetBytes("hunter1client-1")));

            Assert.Equal(expected, Service.SecretHash("hunter1"));
        }

        [Fact]
        public void UsernameIsReadFromTheIdToken()
        {
            var idToken = new JwtSecurityTokenHandler().WriteToken(Token("id"));

            Assert.Equal("hunter1", Service.GetUsername(new[] { new Claim("idToken", idToken) }));
        }

        [Fact]
        public void ValidateResponseAcceptsOnlyKnownKeysLiveTokensOurIssuerAndClient()
        {
            Assert.True(Service.ValidateResponse(Token("id"), false, Token("access", kid: "key-2")));
            Assert.True(Service.ValidateResponse(null, true, Token("access")));

            Assert.False(Service.ValidateResponse(Token("id", kid: "unknown"), false, Token("access")));
            Assert.False(Service.ValidateResponse(Token("id"), false, Token("access", expiresInMinutes: -5)));
            Assert.False(Service.ValidateResponse(Token("id", issuer: "https://elsewhere"), false, Token("access")));
            Assert.False(Service.ValidateResponse(Token("id", audience: "other-client"), false, Token("access")));
            Assert.False(Service.ValidateResponse(Token("id"), false, Token("refresh")));
        }
    }
}
