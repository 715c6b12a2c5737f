/*
 * Works with Cognito user pool tokens. It computes the secret hash sent with username-based
 * requests, reads claims from tokens, signs a user into cookie authentication with their tokens
 * stored as claims, and checks id and access tokens. ValidateCognitoToken combines a key ID match
 * against the configured JWKS entries with the expiry, issuer and signature checks, then applies a
 * rule for each token_use value. The options and the key list are supplied once through the
 * constructor and shared by every check.
 */
using GARLEREX.Shared;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace GARLEREX.Library.Code.Services
{
    public class CognitoService : ICognitoService
    {
        private readonly CognitoOptions _cognitoOptions;
        private readonly List<JWKSOptions> _jwksOptions;

        /// <summary>
        /// HMAC-SHA256, keyed with the app client secret, over the username followed by
        /// appClientId, returned as Base64. The hash only matches when it is sent with the same
        /// username it was computed from.
        /// </summary>
        public string SecretHash(string username)
        {
            var key = Encoding.UTF8.GetBytes(_cognitoOptions.secret);
            var message = Encoding.UTF8.GetBytes(username + _cognitoOptions.appClientId);

            var hash = new HMACSHA256(key);
            return Convert.ToBase64String(hash.ComputeHash(message));
        }

        public CognitoService(CognitoOptions cognitoOptions, List<JWKSOptions> jwksOptions)
        {
            _cognitoOptions = cognitoOptions;
            _jwksOptions = jwksOptions;
        }

        /// <summary>
        /// FirstOrDefault returns null when the token has no claim of that type, so reading Value
        /// then throws NullReferenceException. When several claims match, the first one wins.
        /// </summary>
        public string GetClaimValue(JwtSecurityToken token, string type)
        {
            return token.Claims.Where(claim => claim.Type == type).FirstOrDefault().Value;
        }

        public string GetUsername(IEnumerable<Claim> Claims)
        {
            // Reads the id token that SignInUser stores under the "idToken" claim. The JWT is only
            // decoded, not validated, before its cognito:username claim is read.
            var token = Claims.Where(claim => claim.Type == "idToken").FirstOrDefault()?.Value;
            if (token == null) return null;
            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
            JwtSecurityToken jwtToken = handler.ReadJwtToken(token);
            return GetClaimValue(jwtToken, "cognito:username");
        }

        public JwtPayload GetPayload(string customerAccessToken)
        {
            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
            // ReadJwtToken decodes without checking signature or lifetime, so the payload is
            // returned exactly as sent.
            JwtSecurityToken token = handler.ReadJwtToken(customerAccessToken);

            return token.Payload;
        }

      public async Task SignInUser(HttpContext httpContext,string IdToken, string AccessToken, string RefreshToken)
      {
        // The "idToken" claim name must match the lookup in GetUsername.
        var claims = new[] {
            new Claim("idToken", IdToken),
            new Claim("accessToken", AccessToken),
            new Claim("refreshToken", RefreshToken)
        };

        var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
        // The cookie persists across browser sessions, but its ticket expires ten minutes after
        // sign-in; AllowRefresh lets the cookie handler renew it.
        var authProperties = new AuthenticationProperties()
        {
            AllowRefresh = true,
            IsPersistent = true,
            ExpiresUtc = System.DateTimeOffset.UtcNow.AddMinutes(10),
            IssuedUtc = System.DateTimeOffset.UtcNow
        };
        await httpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity), authProperties);
      }


        public bool ValidateResponse (JwtSecurityToken idToken, bool allowNullIdToken, JwtSecurityToken accessToken )
        {
            // Without an id token, success needs both allowNullIdToken and a valid access token.
            // With an id token, both tokens must pass ValidateCognitoToken.
            if (idToken == null)
            {
              return allowNullIdToken && ValidateCognitoToken(accessToken);
            }
            // Return True if Validations are met and accessToken is valid. 
            else 
            { 
              return (ValidateCognitoToken(idToken) ||
                (allowNullIdToken && idToken == null))
                && ValidateCognitoToken(accessToken); 
            }
        }


        private bool ValidateCognitoToken(JwtSecurityToken token)
        {
            var result = false;                             //  Was validated
            var gotValidKID = false;                        //  Got a valid key ID
            // The key ID in the token header must equal the kid of at least one configured JWKS
            // entry.
            foreach(var jwks in _jwksOptions)
            {
                if (jwks.kid == token.Header["kid"].ToString())
                {
                    gotValidKID = true;
                    break;
                }
            }
            // All three checks run even when the kid is unknown; only their combined result
            // matters.
            bool expireVerify = TokenIsNotExpired(token);    //  Token is not expired.
            bool issVerify = TokenIsFromIssuer(token);       //  Token is from our issuer
            bool signVerify = TokenIsSigned(token);          //  Token is signed with one of our keys
            
            if (gotValidKID && expireVerify && issVerify && signVerify)
            {
                // Id tokens must also carry an aud equal to appClientId, and access tokens pass
                // once the common checks hold. Any other token_use value leaves result false.
                switch (GetClaimValue(token, "token_use"))
                {
                    case "id":
                        result =  TokenIsValid(token);
                        break;
                    case "access":
                        result =  true;
                        break;
                }

            }
            return result;
        }

        private bool TokenIsValid(JwtSecurityToken token)
        {
            return (_cognitoOptions.appClientId == GetClaimValue(token, "aud"));
        }

        private bool TokenIsSigned(JwtSecurityToken token)
        {
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKeys = _jwksOptions.Select(jwks => new JsonWebKey { Kid = jwks.kid, Kty = jwks.kty, N = jwks.n, E = jwks.e }),
                ValidateIssuerSigningKey = true,
                RequireSignedTokens = true,
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = false
            };
            try
            {
                new JwtSecurityTokenHandler().ValidateToken(token.RawData, parameters, out _);
                return true;
            }
            catch (Exception)
            {
                // Any validation failure, including a bad signature or an unknown key, is reported
                // as false rather than thrown.
                return false;
            }
        }

        private bool TokenIsNotExpired(JwtSecurityToken token)
        {
            // Both bounds are strict and are compared against the current UTC time with no
            // clock-skew allowance.
            return ( (token.ValidFrom < DateTime.UtcNow) & (DateTime.UtcNow  < token.ValidTo) );
        }
        private bool TokenIsFromIssuer(JwtSecurityToken token)
        {
            // The iss claim must equal, character for character, the Cognito user pool issuer
            // address built from region and userPoolId.
            return (GetClaimValue(token, "iss") == "https://cognito-idp." + _cognitoOptions.region + ".amazonaws.com/" + _cognitoOptions.userPoolId);
        }

    }
}
