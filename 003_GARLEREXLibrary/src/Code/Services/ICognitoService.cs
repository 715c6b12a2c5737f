/*
 * Declares token helpers: reading claims and usernames from JWTs, validating ID and access tokens,
 * parsing a payload from a token string, computing a per-username secret hash, and signing a user
 * into an HttpContext.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GARLEREX.Library.Code.Services
{
    public interface ICognitoService
    {
        string SecretHash(string username);

        public string GetClaimValue(JwtSecurityToken token, string type);

        public string GetUsername(IEnumerable<Claim> Claims);

        Task SignInUser(HttpContext httpContext, string IdToken, string AccessToken, string RefreshToken);

        bool ValidateResponse(JwtSecurityToken idToken, bool allowNullIdToken, JwtSecurityToken accessToken);

        JwtPayload GetPayload(string customerAccessToken);
    }
}
