// Part of the HuntTag servers' stand-in: the sign-in service (Cognito user pool) the Cognito client stand-in posts username and password to.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;

namespace HuntTagApi
{
    public class SignInEndpoints
    {
        private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(3);
        private readonly AppConfig _config;
        private readonly DataStore _data;
        private readonly ConcurrentDictionary<string, (string username, DateTime expires)> _mfaSessions = new ConcurrentDictionary<string, (string, DateTime)>();

        public SignInEndpoints(AppConfig config, DataStore data)
        {
            _config = config;
            _data = data;
        }

        public record InitiateAuthRequest(string UserPoolId, string ClientId, string Username, string Password, string SecretHash);

        public record ChallengeRequest(string ClientId, string Session, string ChallengeName, string Username, string Code, string SecretHash);

        /// <summary>Password step: tokens, or the SMS_MFA challenge with a session for a user with an MFA code.</summary>
        public IResult InitiateAuth(InitiateAuthRequest request)
        {
            if (request.UserPoolId != _config.UserPoolId || request.ClientId != _config.ClientId)
            {
                return Error("ResourceNotFoundException", "User pool client does not exist.");
            }
            if (string.IsNullOrEmpty(request.Username) || string.IsNullOrEmpty(request.Password))
            {
                return Error("InvalidParameterException", "Missing required parameter USERNAME or PASSWORD.");
            }
            if (request.SecretHash != _config.SecretHash(request.Username))
            {
                return Error("NotAuthorizedException", $"Unable to verify secret hash for client {request.ClientId}.");
            }
            var user = _data.FindUser(request.Username);
            if (user == null)
            {
                return Error("UserNotFoundException", "User does not exist.");
            }
            if (user.Value.password != request.Password)
            {
                return Error("NotAuthorizedException", "Incorrect username or password.");
            }
            // The code is fixed per user in the data store and is never sent anywhere, while
            // Cognito texts a new code at each sign-in.
            if (!string.IsNullOrEmpty(user.Value.mfaCode))
            {
                var session = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                _mfaSessions[session] = (user.Value.username, DateTime.UtcNow + CodeLifetime);
                // Cognito's SMS_MFA challenge also carries ChallengeParameters, such as the
                // delivery medium and destination of the code, but here only the name and session
                // come back.
                return Results.Json(new { challengeName = "SMS_MFA", session, authenticationResult = (object)null });
            }
            return Tokens(user.Value.username);
        }

        /// <summary>SMS_MFA step: tokens for the user's code; a wrong code keeps the session for another try.</summary>
        public IResult RespondToChallenge(ChallengeRequest request)
        {
            if (request.ClientId != _config.ClientId)
            {
                return Error("ResourceNotFoundException", "User pool client does not exist.");
            }
            if (request.ChallengeName != "SMS_MFA")
            {
                return Error("InvalidParameterException", $"Challenge {request.ChallengeName} is not supported.");
            }
            if (request.Username == null || request.SecretHash != _config.SecretHash(request.Username))
            {
                return Error("NotAuthorizedException", $"Unable to verify secret hash for client {request.ClientId}.");
            }
            if (request.Session == null || !_mfaSessions.TryGetValue(request.Session, out var session)
                || !string.Equals(session.username, request.Username, StringComparison.OrdinalIgnoreCase))
            {
                return Error("NotAuthorizedException", "Invalid session for the user.");
            }
            if (DateTime.UtcNow > session.expires)
            {
                _mfaSessions.TryRemove(request.Session, out _);
                return Error("ExpiredCodeException", "Invalid code provided, please request a code again.");
            }
            if (request.Code != _data.FindUser(session.username)?.mfaCode)
            {
                return Error("CodeMismatchException", "Invalid code received for user.");
            }
            _mfaSessions.TryRemove(request.Session, out _);
            return Tokens(session.username);
        }

        private IResult Tokens(string username)
        {
            var accessToken = _config.SignInAccessToken(username);
            var authenticationResult = new { accessToken };
            // Only an access token comes back here, while Cognito's AuthenticationResult also
            // holds an ID token, a refresh token, ExpiresIn and TokenType.
            return Results.Json(new { challengeName = (string)null, session = (string)null, authenticationResult });
        }

        private static IResult Error(string type, string message)
        {
            return Results.Json(new { __type = type, message }, statusCode: StatusCodes.Status400BadRequest);
        }
    }
}
