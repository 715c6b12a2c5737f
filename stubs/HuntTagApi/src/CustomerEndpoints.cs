// Part of the HuntTag servers' stand-in: the backend's connectcustomer, customerdata and savetagquestionnaire, as CustomerService calls them.
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using GARLEREX.HuntTag.API.DataStore;
using GARLEREX.Shared.HuntTagApp.Constants;
using GARLEREX.Shared.HuntTagApp.RequestResponse;
using Microsoft.AspNetCore.Http;

namespace HuntTagApi
{
    public class CustomerEndpoints
    {
        /// <summary>The app's LoginFailedReasonCodes.AuthenticationFailed.</summary>
        private const int AuthenticationFailed = 1;

        private readonly AppConfig _config;
        private readonly DataStore _data;

        public CustomerEndpoints(AppConfig config, DataStore data)
        {
            _config = config;
            _data = data;
        }

        /// <summary>
        /// Swaps a sign-in access token for a customer token. Failures are answered 200 with
        /// isAuthenticated=false and a reason code, the only way the app learns the reason.
        /// </summary>
        public IResult ConnectCustomer(CognitoAuthenticationRequest request)
        {
            var response = new CustomerAuthenticationResponse { AuthenticationSource = _config.Environment };
            var username = _config.UsernameFrom(request.JWTToken);
            var user = username == null ? null : _data.FindUser(username);
            if (username == null)
            {
                response.AuthenticationFailedReasonCode = AuthenticationFailed;
                response.AuthenticationFailedReason = "The sign-in access token is not valid.";
            }
            else if (user == null || _data.Customer(user.Value.customerId) == null)
            {
                response.AuthenticationFailedReasonCode = AuthenticationFailed;
                response.AuthenticationFailedReason = $"No customer account for {username}.";
            }
            else
            {
                response.CustomerId = user.Value.customerId;
                response.CustomerAccessToken = _config.CustomerToken(user.Value.customerId, request.DeviceId);
                response.IsAuthenticated = true;
            }
            return Results.Json(response);
        }

        /// <summary>The stored customer with dependents, addresses, licences and tags, for the customer of the token only.</summary>
        public IResult CustomerData(HttpRequest request, int customerid)
        {
            var tokenId = _config.CustomerIdFrom(request.Headers[HeaderKeys.X_GARLEREX_CUSTOMERACCESSTOKEN]);
            if (tokenId == null)
            {
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }
            if (tokenId != customerid)
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }
            var customer = _data.Customer(customerid);
            var message = customer == null ? Convert.ToBase64String(Encoding.UTF8.GetBytes($"Customer {customerid} not found.")) : null;
            return Results.Json(new { isSuccess = customer != null, message, source = _config.Environment, customer });
        }

        /// <summary>
        /// Saves a harvest report after checking the token, that the Base64 header and the tag id
        /// header match the body, and that the tag is the customer's or a dependent's. Answers the
        /// envelope the app reads: status "Success", or "Failure" with the reason.
        /// </summary>
        public IResult SaveTagQuestionnaire(HttpRequest request, RawSaveTagRequest body)
        {
            var customerId = _config.CustomerIdFrom(request.Headers[HeaderKeys.X_GARLEREX_CUSTOMERACCESSTOKEN]);
            if (customerId == null)
            {
                return Envelope(StatusCodes.Status401Unauthorized, "Unauthorized: the customer access token is not valid.");
            }
            if (Decode(request.Headers[HeaderKeys.X_GARLEREX_SAVETAGREQUEST]) != body.SerializedSaveTagRequest
                || request.Headers[HeaderKeys.X_GARLEREX_TAGID] != body.TagId)
            {
                return Envelope(StatusCodes.Status400BadRequest, "The request headers do not match the body.");
            }
            var save = Parse(body.SerializedSaveTagRequest);
            if (save == null || save.Id != body.TagId)
            {
                return Envelope(StatusCodes.Status400BadRequest, "The report is not readable or its id is not the tag id.");
            }
            if (save.CustomerId != customerId || !_data.HasTag(customerId.Value, save.Id))
            {
                return Envelope(StatusCodes.Status403Forbidden, $"Tag {save.Id} is not one of customer {customerId}'s or a dependent's.");
            }

            _data.SaveTagResponse(customerId.Value, save.Id, JsonSerializer.SerializeToNode(save, JsonSerializerOptions.Web).AsObject());
            var result = new SaveTagResponse { TagId = save.Id, Success = true, ProcessedOn = DateTime.UtcNow };
            return Envelope(StatusCodes.Status200OK, null, JsonSerializer.Serialize(result));
        }

        private static SaveTagRequest Parse(string serialized)
        {
            try
            {
                return JsonSerializer.Deserialize<SaveTagRequest>(serialized?.Trim() ?? string.Empty, JsonSerializerOptions.Web);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Decode(string base64)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? string.Empty));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static IResult Envelope(int statusCode, string exception, string body = null)
        {
            var headers = new JsonObject
            {
                ["Content-Type"] = "application/json",
                [HeaderKeys.X_GARLEREX_RESPONSE_STATUS] = exception == null ? "Success" : "Failure"
            };
            if (exception != null)
            {
                headers[HeaderKeys.X_GARLEREX_RESPONSE_EXCEPTION] = exception;
            }
            return Results.Json(new { statusCode, headers, body = body ?? string.Empty, isBase64Encoded = false }, statusCode: statusCode);
        }
    }
}
