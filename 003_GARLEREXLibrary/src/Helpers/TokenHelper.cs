/*
 * Issues and checks HMAC-SHA256-signed JWTs in which the issuer also serves as the audience, and
 * moves tokens from claims into gRPC call metadata. The GenerateJwtToken overloads differ only in
 * which times the caller supplies. All of them end in InternalGenerateJwtToken, which signs the
 * token and immediately validates it with GetClaimsPrincipalFromToken. ValidateToken is the strict
 * check: it allows no clock skew and returns null on any failure. GetClaimsPrincipalFromToken
 * allows five minutes before nbf and throws on failure.
 */
using GARLEREX.Library.Code;
using Grpc.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;


namespace GARLEREX.Library.Helpers
{
    public class TokenHelper
    {

        public ClaimsPrincipal ValidateToken(string issuer, string authToken, byte[] tokenSecurityKey)
        {
            try
            {
                // Issuer and audience must both equal issuer, and an exp claim is required.
                // ClockSkew of zero removes the default tolerance, so a token is rejected the
                // moment exp passes.
                var validationParameters = new TokenValidationParameters()
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(tokenSecurityKey),
                    ValidateIssuer = true,
                    ValidIssuer = issuer,
                    ValidateAudience = true,
                    ValidAudience = issuer,
                    RequireExpirationTime = true,
                    ValidateLifetime = true,
                    ClockSkew = TimeSpan.Zero
                };

                return new JwtSecurityTokenHandler().ValidateToken(authToken, validationParameters, out var validatedToken);
            }
            catch (Exception)
            {
                // Every failure, including a malformed token, a bad signature or expiry, collapses
                // to null.
                return null;
            }
        }

        public static string GenerateJwtToken(string encryptionKey, IEnumerable<Claim> claims, string issuer, DateTime notBefore, DateTime expires)
        {
            // Both times must be DateTimeKind.Utc; Local or Unspecified values throw before
            // anything is signed.
            if (notBefore.Kind != DateTimeKind.Utc)
            {
                throw new Exception(string.Format("The notBefore DateTime must be Utc: {0}", notBefore));
            }

            if (expires.Kind != DateTimeKind.Utc)
            {
                throw new Exception(string.Format("The expires DateTime must be Utc: {0}", expires));
            }

            return InternalGenerateJwtToken(encryptionKey, claims, issuer, notBefore, expires);
        }

        public static string GenerateJwtToken(string encryptionKey, IEnumerable<Claim> claims, string issuer, DateTime expires)
        {
            // notBefore is the current UTC time, and only expires has its Kind checked.
            var notBefore = DateTime.UtcNow;
            if (expires.Kind != DateTimeKind.Utc)
            {
                throw new Exception(string.Format("The expires DateTime must be Utc: {0}", expires));
            }

            return InternalGenerateJwtToken(encryptionKey, claims, issuer, notBefore, expires);
        }

        public static string GenerateJwtToken(string encryptionKey, IEnumerable<Claim> claims, string issuer)
        {
            var notBefore = DateTime.UtcNow;
            // With no times given, the token is valid from now for one day.
            var expires = DateTime.UtcNow.AddDays(1);

            return InternalGenerateJwtToken(encryptionKey, claims, issuer, notBefore, expires);
        }

        private static string InternalGenerateJwtToken(string encryptionKey, IEnumerable<Claim> claims, string issuer, DateTime notBefore, DateTime expires)
        {
            // The signing key is the UTF-8 bytes of encryptionKey. GetClaimsPrincipalFromToken
            // derives its key the same way, so both sides must use the identical string.
            var tokenKey = Encoding.UTF8.GetBytes(encryptionKey);

            var handler = new JwtSecurityTokenHandler();
            var jwt = new JwtSecurityToken(
                issuer: issuer,
                audience: issuer,
                claims: claims,
                notBefore: notBefore,
                expires: expires,
                signingCredentials: new SigningCredentials(new SymmetricSecurityKey(tokenKey),
                    SecurityAlgorithms.HmacSha256Signature));

            var token = handler.WriteToken(jwt);

            // The freshly written token is validated with the same key and issuer. If that
            // validation fails, the exception propagates and no token is returned.
            ClaimsPrincipal validatedClaims = GetClaimsPrincipalFromToken(token, encryptionKey, issuer);

            return token;
        }

        public static Metadata AddJwtToken(IEnumerable<Claim> claims, string tokenName)
        {
            var metaData = new Metadata();

            // The claim value is added under the same name. When claims are null or have no claim
            // named tokenName, the returned Metadata is empty.
            var jwtToken = claims?.Where(claim => claim.Type == tokenName).FirstOrDefault()?.Value;
            if (jwtToken != null)
            {
                metaData.Add(tokenName, jwtToken);
            }

            return metaData;
        }

        public static Metadata AddJwtToken(IHttpContextAccessor httpContextAccessor, string tokenName)
        {
            return AddJwtToken(httpContextAccessor?.HttpContext?.User?.Claims, tokenName);
        }

        public static Metadata AddJwtToken(HttpContext httpContext, string tokenName)
        {
            return AddJwtToken(httpContext?.User?.Claims, tokenName);
        }

        public static (string, Metadata) SetRequestToken(Metadata metadata, string tokenName)
        {
            // Null when metadata is null or has no entry named tokenName; the metadata itself is
            // returned unchanged alongside it.
            var requestToken = metadata?.Get(tokenName)?.Value;

            return (requestToken, metadata);
        }

        public static ClaimsPrincipal GetClaimsPrincipalFromToken(string jwtToken, string encryptionKey, string issuer)
        {
            var secretKeyInBytes = Encoding.UTF8.GetBytes(encryptionKey);

            // The current time, UTC when nbf is UTC and local otherwise, must lie between nbf
            // minus five minutes and exp, both ends inclusive. For example, with nbf at 12:00, a
            // check at 11:57 passes and one at 11:54 fails.
            LifetimeValidator lifetimeValidator = new LifetimeValidator(
            (DateTime? notBefore, DateTime? expires, SecurityToken securityToken, TokenValidationParameters validationParameters) =>
            {
                var clone = validationParameters.Clone();
                clone.LifetimeValidator = null;

                DateTime currentTime;

                if (notBefore.Value.Kind == DateTimeKind.Utc)
                {
                    currentTime = DateTime.UtcNow;
                }
                else
                {
                    currentTime = DateTime.Now;
                }

                notBefore = notBefore.Value.AddMinutes(-5);

                var invalidBefore = notBefore;
                var invalidAfter = expires.Value;

                return DateTime.Compare(currentTime, invalidBefore.Value) >= 0 && DateTime.Compare(currentTime, invalidAfter) <= 0;
            });

            // ValidateIssuer and ValidateAudience keep their default of true, so iss and aud must
            // both equal issuer. Unlike ValidateToken, a failure here throws.
            var validationParameters = new TokenValidationParameters()
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(secretKeyInBytes),
                ValidateLifetime = true,
                ValidIssuer = issuer,
                ValidAudience = issuer,
                LifetimeValidator = lifetimeValidator
            };

            return new JwtSecurityTokenHandler().ValidateToken(jwtToken, validationParameters, out var validatedToken);
        }

        /// <summary>
        /// Removes every occurrence of "Bearer " with its trailing space, matching case exactly, so
        /// "Bearer abc" gives "abc" while "bearer abc" is returned unchanged. Null or empty input
        /// comes back as is.
        /// </summary>
        public static string GetJWTTokenFromBearer(string bearerAuthorization)
        {
            if (String.IsNullOrEmpty(bearerAuthorization))
            {
                return bearerAuthorization;
            }
            else
            {
                return bearerAuthorization.Replace("Bearer ", string.Empty);
            }
        }

    }
}
