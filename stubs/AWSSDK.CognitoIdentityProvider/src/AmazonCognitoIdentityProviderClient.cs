// Stands in for AmazonCognitoIdentityProviderClient of AWSSDK.CognitoIdentityProvider: posts sign-in steps to the backend stand-in.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

[assembly: InternalsVisibleTo("Amazon.Extensions.CognitoAuthentication")]

namespace Amazon.CognitoIdentityProvider
{
    public interface IAmazonCognitoIdentityProvider
    {
        Task<RespondToAuthChallengeResponse> RespondToAuthChallengeAsync(RespondToAuthChallengeRequest request, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Sends each call as JSON to {endpoint}/cognito/..., the endpoint being the one the AWS SDK reads
    /// for this service: AWS_ENDPOINT_URL_COGNITO_IDENTITY_PROVIDER, else AWS_ENDPOINT_URL.
    /// </summary>
    public class AmazonCognitoIdentityProviderClient : IAmazonCognitoIdentityProvider
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly string _endpoint;

        /// <summary>
        /// Credentials and region are ignored in this stub. The SDK client uses them and, when no
        /// endpoint variable is set, addresses the region's Cognito endpoint. Here, a missing
        /// endpoint makes every call throw HttpRequestException.
        /// </summary>
        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
        {
            _endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_COGNITO_IDENTITY_PROVIDER");
            if (string.IsNullOrEmpty(_endpoint))
            {
                _endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
            }
        }

        public Task<RespondToAuthChallengeResponse> RespondToAuthChallengeAsync(RespondToAuthChallengeRequest request, CancellationToken cancellationToken = default)
        {
            var responses = request.ChallengeResponses;
            // Only USERNAME, SMS_MFA_CODE and SECRET_HASH are forwarded from ChallengeResponses in
            // this stub, whereas the SDK sends the whole map, so any other challenge answer is
            // dropped.
            var body = new
            {
                clientId = request.ClientId,
                session = request.Session,
                challengeName = request.ChallengeName?.Value,
                username = responses?.GetValueOrDefault("USERNAME"),
                code = responses?.GetValueOrDefault("SMS_MFA_CODE"),
                secretHash = responses?.GetValueOrDefault("SECRET_HASH")
            };
            return PostAsync("cognito/respond-to-challenge", body, cancellationToken);
        }

        /// <summary>
        /// Posts one sign-in step and reads the answer: challenge, session and tokens on success, or
        /// the Cognito error named by "__type" thrown as its exception class.
        /// </summary>
        internal async Task<RespondToAuthChallengeResponse> PostAsync(string path, object body, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(_endpoint))
            {
                throw new HttpRequestException("No Cognito endpoint: set AWS_ENDPOINT_URL_COGNITO_IDENTITY_PROVIDER or AWS_ENDPOINT_URL.");
            }

            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            using var message = await Http.PostAsync(_endpoint.TrimEnd('/') + "/" + path, content, cancellationToken);
            var text = await message.Content.ReadAsStringAsync(cancellationToken);
            using var document = string.IsNullOrWhiteSpace(text) ? null : JsonDocument.Parse(text);
            var root = document?.RootElement ?? default;

            if (!message.IsSuccessStatusCode)
            {
                var type = Text(root, "__type");
                var error = Text(root, "message") ?? message.ReasonPhrase;
                throw AmazonCognitoIdentityProviderException.FromType(type, error, message.StatusCode);
            }

            var response = new RespondToAuthChallengeResponse
            {
                HttpStatusCode = message.StatusCode,
                ChallengeName = ChallengeNameType.Find(Text(root, "challengeName")),
                Session = Text(root, "session")
            };
            if (root.ValueKind == JsonValueKind.Object
                && root.TryGetProperty("authenticationResult", out var result)
                && result.ValueKind == JsonValueKind.Object)
            {
                response.AuthenticationResult = new AuthenticationResultType { AccessToken = Text(result, "accessToken") };
            }
            return response;
        }

        private static string Text(JsonElement element, string name)
        {
            return element.ValueKind == JsonValueKind.Object
                && element.TryGetProperty(name, out var value)
                && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        }
    }
}
