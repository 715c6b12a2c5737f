/*
 * Covers the JWT helper: creating signed tokens, validating them two ways, the rules for start and
 * expiry dates, and moving tokens in and out of gRPC metadata and bearer headers. On failure,
 * ValidateToken returns null while GetClaimsPrincipalFromToken throws, and the tests check the two
 * side by side.
 */
using System;
using System.Security.Claims;
using System.Text;
using GARLEREX.Library.Helpers;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace GARLEREX.Tests.Library
{
    public class TokenHelperTests
    {
        /// <summary>
        /// Upper-casing this key changes its bytes, which gives a wrong key of the same length for
        /// the negative checks.
        /// </summary>
        private const string Key = "a-signing-key-of-at-least-32-bytes!!";
        private const string Issuer = "https://issuer.local";
        private static readonly Claim[] Claims = { new Claim("customerId", "42"), new Claim("accessToken", "abc.def.ghi") };

        [Fact]
        public void GeneratedTokenValidatesWithItsKeyOnly()
        {
            var token = TokenHelper.GenerateJwtToken(Key, Claims, Issuer);

            var principal = new TokenHelper().ValidateToken(Issuer, token, Encoding.UTF8.GetBytes(Key));
            Assert.Equal("42", principal.FindFirst("customerId").Value);
            Assert.Equal("42", TokenHelper.GetClaimsPrincipalFromToken(token, Key, Issuer).FindFirst("customerId").Value);

            Assert.Null(new TokenHelper().ValidateToken(Issuer, token, Encoding.UTF8.GetBytes(Key.ToUpperInvariant())));
            Assert.ThrowsAny<SecurityTokenException>(() => TokenHelper.GetClaimsPrincipalFromToken(token, Key.ToUpperInvariant(), Issuer));
        }

        [Fact]
        public void DatesMustBeUtcAndTheClaimsPrincipalAllowsFiveMinutesEarly()
        {
            // A start or expiry date given in local time is rejected with a plain Exception, so
            // both dates must have DateTimeKind.Utc.
            Assert.Throws<Exception>(() => TokenHelper.GenerateJwtToken(Key, Claims, Issuer, DateTime.Now.AddHours(1)));
            Assert.Throws<Exception>(() => TokenHelper.GenerateJwtToken(Key, Claims, Issuer, DateTime.Now, DateTime.UtcNow.AddHours(1)));

            // A token that becomes valid two minutes from now passes GetClaimsPrincipalFromToken,
            // which tolerates five minutes early. It fails ValidateToken, which returns null.
            var soon = TokenHelper.GenerateJwtToken(Key, Claims, Issuer, DateTime.UtcNow.AddMinutes(2), DateTime.UtcNow.AddHours(1));
            Assert.NotNull(TokenHelper.GetClaimsPrincipalFromToken(soon, Key, Issuer));
            Assert.Null(new TokenHelper().ValidateToken(Issuer, soon, Encoding.UTF8.GetBytes(Key)));

            // A generated token is checked at once, so one that is not yet valid throws.
            Assert.ThrowsAny<SecurityTokenException>(() => TokenHelper.GenerateJwtToken(Key, Claims, Issuer, DateTime.UtcNow.AddMinutes(10), DateTime.UtcNow.AddHours(1)));
        }

        [Fact]
        public void GrpcMetadataCarriesTheNamedTokenAndBearerIsStripped()
        {
            // AddJwtToken copies the claim named accessToken into the metadata, and
            // SetRequestToken reads it back by the same name. A name with no matching claim gives
            // empty metadata.
            var metadata = TokenHelper.AddJwtToken(Claims, "accessToken");
            var (token, _) = TokenHelper.SetRequestToken(metadata, "accessToken");

            Assert.Equal("abc.def.ghi", token);
            Assert.Empty(TokenHelper.AddJwtToken(Claims, "idToken"));
            Assert.Null(TokenHelper.SetRequestToken(null, "accessToken").Item1);

            // The Bearer prefix and its space are removed, and an empty header gives an empty
            // string.
            Assert.Equal("abc.def.ghi", TokenHelper.GetJWTTokenFromBearer("Bearer abc.def.ghi"));
            Assert.Equal(string.Empty, TokenHelper.GetJWTTokenFromBearer(string.Empty));
        }
    }
}
