// Part of the HuntTag servers' stand-in: the app's settings it must agree with, and the tokens it signs and checks.
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using GARLEREX.Library.Helpers;
using GARLEREX.Shared.HuntTagApp.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace HuntTagApi
{
    public class AppConfig
    {
        public string Environment { get; private set; }
        public string UserPoolId { get; private set; }
        public string ClientId { get; private set; }
        public string ClientSecret { get; private set; }
        public string CustomerTokenKey { get; private set; }
        public string CustomerTokenIssuer { get; private set; }
        public string SendGridKey { get; private set; }
        public string SignInKey { get; private set; }
        public string SignInIssuer { get; private set; }

        /// <summary>Reads the app's appsettings.json with its personaldefaults.json beside it, as the app layers them.</summary>
        public static AppConfig Load(string appSettingsPath, string signInKey)
        {
            var full = Path.GetFullPath(appSettingsPath);
            var settings = new ConfigurationBuilder()
                .AddJsonFile(full)
                .AddJsonFile(Path.Combine(Path.GetDirectoryName(full), "personaldefaults.json"), optional: true)
                .Build();
            return new AppConfig
            {
                Environment = settings["Environment"],
                UserPoolId = settings["Cognito:userPoolId"],
                ClientId = settings["Cognito:appClientId"],
                ClientSecret = settings["Cognito:secret"],
                CustomerTokenKey = settings["TokenAuthenticationOptions:JWTEncryptionKey"],
                CustomerTokenIssuer = settings["TokenAuthenticationOptions:ValidIssuer"],
                SendGridKey = settings["SendGrid:APIKey"],
                SignInKey = signInKey,
                SignInIssuer = $"https://cognito-idp.{settings["AWS:Region"]}.amazonaws.com/{settings["Cognito:userPoolId"]}"
            };
        }

        /// <summary>Cognito's SECRET_HASH: Base64(HMAC-SHA256(key: client secret, message: username + client id)).</summary>
        public string SecretHash(string username)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ClientSecret));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(username + ClientId)));
        }

        /// <summary>The customer token the app decodes with TokenHelper.GetClaimsPrincipalFromToken: iss = aud = ValidIssuer, nbf, exp, the id claim.</summary>
        public string CustomerToken(int customerId, string deviceId)
        {
            var claims = new[]
            {
                new Claim(CustomerClaimType.Id, customerId.ToString()),
                new Claim("deviceid", deviceId ?? string.Empty),
                new Claim("jti", Guid.NewGuid().ToString())
            };
            return TokenHelper.GenerateJwtToken(CustomerTokenKey, claims, CustomerTokenIssuer, DateTime.UtcNow.AddYears(1));
        }

        /// <summary>The customer id of a valid customer token, else null.</summary>
        public int? CustomerIdFrom(string token)
        {
            try
            {
                var id = TokenHelper.GetClaimsPrincipalFromToken(token, CustomerTokenKey, CustomerTokenIssuer).FindFirst(CustomerClaimType.Id)?.Value;
                return int.TryParse(id, out var value) ? value : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The sign-in access token as Cognito shapes it (HS256 here), with username and token_use=access.</summary>
        public string SignInAccessToken(string username)
        {
            // Here sub is set to the username, whereas a Cognito access token carries the user's
            // generated sub identifier in sub and the username only in its own claim.
            var claims = new[] { new Claim("sub", username), new Claim("username", username), new Claim("token_use", "access"),
                new Claim("client_id", ClientId), new Claim("jti", Guid.NewGuid().ToString()) };
            var now = DateTime.UtcNow;
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SignInKey)), SecurityAlgorithms.HmacSha256);
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(SignInIssuer, null, claims, now, now.AddHours(1), credentials));
        }

        /// <summary>The username of a valid access token this server signed, else null.</summary>
        public string UsernameFrom(string accessToken)
        {
            try
            {
                var parameters = new TokenValidationParameters
                {
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SignInKey)),
                    ValidIssuer = SignInIssuer,
                    ValidateAudience = false
                };
                var principal = new JwtSecurityTokenHandler().ValidateToken(accessToken, parameters, out _);
                var isAccess = principal.FindFirst("token_use")?.Value == "access" && principal.FindFirst("client_id")?.Value == ClientId;
                return isAccess ? principal.FindFirst("username")?.Value : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
