/*
 * Client-side service for the customer API. It exchanges a Cognito JWT for a customer
 * authentication response, fetches a customer record by id, and uploads a completed tag response.
 * Each public method first checks App-wide flags: connectivity, server processing, and either
 * login or API permission. When a flag is off it skips the network and returns an empty result.
 * Each method works with its own HttpClient: it clears the client's default headers and writes a
 * fresh set of x-garlerex headers before the call. A MethodContext times every call and is ended
 * in a finally block, and a nested AutoMapper profile shapes local models into the shared request
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Newtonsoft.Json;
using GARLEREX.HuntTag;
using System.IdentityModel.Tokens.Jwt;
using GARLEREX.Library.Diagnostics;
using System.Security.Claims;
using GARLEREX.Library.Helpers;
using GARLEREX.HuntTag.Configuration;
using GARLEREX.HuntTag.Exceptions;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Settings;
using GARLEREX.HuntTag.Models;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;
using GARLEREX.Shared.HuntTagApp.CloudWatch;
using GARLEREX.Shared.HuntTagApp.RequestResponse;
using Xamarin.Essentials;

namespace GARLEREX.HuntTag.Services
{
    /// <summary>
    /// Failures are handled per method. Authentication always comes back with a response object.
    /// Customer lookup returns null, an empty Customer, or throws a HuntTag exception. Tag upload
    /// returns true or false, or throws.
    /// </summary>
    public class CustomerService : ICustomerService<Customer>
    {
        /// <summary>
        /// Registers the mappings UploadTagResponse relies on when it calls _mapper.Map. It takes
        /// effect only if the IMapper injected into this service was built with this profile.
        /// </summary>
        private class MapperProfile : Profile
        {
            public MapperProfile()
            {
                // CustomerId comes from App.CurrentCustomerId, not from the source. KillUnitCode
                // is filled only when KillUnitId > 0 and KillUnit is loaded. HuntNumber is routed
                // by DrawTagId. For example, DrawTagId 5 with HuntNumber "A1" gives HuntNumber
                // "A1" and OTCClassCode "". DrawTagId 0 gives HuntNumber "" and OTCClassCode "A1".
                CreateMap<Models.TagResponse, Shared.HuntTagApp.RequestResponse.SaveTagRequest>()
                    .ForMember(dest => dest.CustomerId, opt => opt.MapFrom(src => App.CurrentCustomerId))
                    .ForMember(dest => dest.KillUnitCode, opt => opt.MapFrom(src => src.KillUnitId > 0 && src.KillUnit != null ? src.KillUnit.UnitVariantCode : string.Empty))
                    .ForMember(dest => dest.HuntNumber, opt => opt.MapFrom(src => src.DrawTagId > 0 ? src.HuntNumber : string.Empty))
                    .ForMember(dest => dest.OTCClassCode, opt => opt.MapFrom(src => src.DrawTagId <= 0 ? src.HuntNumber : string.Empty));

                // Renames the local keys to the shared model's names: TagId becomes TagResponseId
                // and GMUId becomes UnitVariantId. The remaining members copy across under the
                // same names.
                CreateMap<Models.GMUHunted, Shared.HuntTagApp.Models.GMUHunted>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                    .ForMember(dest => dest.TagResponseId, opt => opt.MapFrom(src => src.TagId))
                    .ForMember(dest => dest.UnitVariantId, opt => opt.MapFrom(src => src.GMUId))
                    .ForMember(dest => dest.HuntUnitVariantCode, opt => opt.MapFrom(src => src.HuntUnitVariantCode))
                    .ForMember(dest => dest.DaysHunted, opt => opt.MapFrom(src => src.DaysHunted))
                    .ForMember(dest => dest.IsKillUnit, opt => opt.MapFrom(src => src.IsKillUnit));

                // Only TransporterPhoneNumber is configured explicitly. Any other members rely on
                // AutoMapper's same-name convention.
                CreateMap<Models.TransportationInfo, Shared.HuntTagApp.Models.TransportationInfo>()
                    .ForMember(dest => dest.TransporterPhoneNumber, opt => opt.MapFrom(src => src.TransporterPhoneNumber));
            }
        }

        /// <summary>
        /// Used only by GetCustomerAsync, which rewrites its default headers on each call.
        /// </summary>
        private readonly HttpClient _httpGetClient;
        /// <summary>
        /// Used only by GetWithDefaultHeaders during authentication. The semaphore in
        /// AuthenticateCognitoUser keeps two authentications from rewriting its headers at once.
        /// </summary>
        private readonly HttpClient _httpPutClient;
        /// <summary>
        /// Used by UploadTagResponse, which sends a PUT through it despite the field name.
        /// </summary>
        private readonly HttpClient _httpPostClient;
        /// <summary>
        /// Supplies AppId, the URL path pieces used by the two URL builders, and the TimeMethods
        /// flag passed to each MethodContext.
        /// </summary>
        private readonly AppOptions _appOptions;
        private readonly IMapper _mapper;
        /// <summary>
        /// A semaphore with a count of 1, so only one authentication through this service runs at
        /// a time. It has no system-wide name (.NET on Linux has no named semaphores).
        /// </summary>
        private Semaphore _authorizerSemaphore = new Semaphore(1, 1);

        public CustomerService(IHttpClientFactory httpClientFactory,
                                AppOptions appOptions,
                                IMapper mapper,
                                IOverrideConfiguration overrideConfiguration)
        {
            // IHttpClientFactory returns a new HttpClient for each CreateClient call, even with
            // the same name. The three fields therefore share configuration but keep separate
            // DefaultRequestHeaders.
            _httpGetClient = httpClientFactory.CreateClient("CustomerServiceHttpClientName");
            _httpPutClient = httpClientFactory.CreateClient("CustomerServiceHttpClientName");
            _httpPostClient = httpClientFactory.CreateClient("CustomerServiceHttpClientName");
            _appOptions = appOptions;
            _mapper = mapper;
        }

        /// <summary>
        /// Exchanges a Cognito JWT for a customer authentication response by PUTting the request to
        /// the connect-customer endpoint. It never throws to the caller. Blocked flags, HTTP
        /// failures and parse errors are logged and end at the final return, which hands back a
        /// new, empty CustomerAuthenticationResponse.
        /// </summary>
        public async Task<CustomerAuthenticationResponse> AuthenticateCognitoUser(Shared.HuntTagApp.RequestResponse.CognitoAuthenticationRequest cognitoAuthenticationRequest)
        {
            MethodContext mc = new MethodContext(App.AppLogger, _appOptions.TimeMethods);

            // Built before the try so the TooManyRequests handler can put the endpoint into its
            // exception.
            string connectCustomerApi = this.GetPutPostApiResource(MagicValues.CONNECTCUSTOMER);

            // Placeholder kept in the log messages when the token is never parsed or has no
            // username claim.
            string username = "USERNAME UNKNOWN";

            try
            {
                // Taken inside the try so the finally releases it on every path, including the
                // early return at the PUT. A second caller blocks here until the first one
                // finishes.
                LockSemaphore(_authorizerSemaphore);

                // All three flags must be true. Otherwise only a warning is written and the method
                // falls through to the empty response.
                if (App.ConnectivityTest.IsConnected && App.ProcessServerRequests && App.AppLoginAllowed)
                {
                    App.AppLogger.LogInformation<CustomerService>("Starting Authenticate Customer");
                    App.AppLogger.LogDebug<CustomerService>("{CognitoAuthenticationRequest}. {JWTToken} received", nameof(CognitoAuthenticationRequest), nameof(cognitoAuthenticationRequest.JWTToken));

                    // This constructor only decodes the compact JWT so its claims can be read. The
                    // raw token itself is forwarded to the API in a header.
                    JwtSecurityToken token = new JwtSecurityToken(cognitoAuthenticationRequest.JWTToken);
                    username = this.GetClaimValue(token, "username");
                    App.AppLogger.LogDebug<CustomerService>("Authorizer - {CognitoAuthenticationRequest}, {CognitoAuthenticationRequest}. Username: {Username}", nameof(CognitoAuthenticationRequest), nameof(CognitoAuthenticationRequest), username);

                    string deviceId = App.UniqueDeviceId;
                    // The request is filled in before the header dictionary is built, because the
                    // headers repeat the request's Username, DeviceId and AppId.
                    cognitoAuthenticationRequest.DeviceId = deviceId;
                    cognitoAuthenticationRequest.AppId = _appOptions.AppId;
                    cognitoAuthenticationRequest.Username = username;

                    App.AppLogger.LogInformation<CustomerService>("Calling Put On {ConnectCustomerApi}", connectCustomerApi);

                    // These headers replace everything on _httpPutClient; GetWithDefaultHeaders
                    // clears the client before adding them. OverrideCustomerId is passed exactly
                    // as the caller set it.
                    Dictionary<string, string> headersToAdd = new Dictionary<string, string>();
                    headersToAdd.Add("x-garlerex-cognitoaccesstoken", cognitoAuthenticationRequest.JWTToken);
                    headersToAdd.Add("x-garlerex-cognitousername", cognitoAuthenticationRequest.Username);
                    headersToAdd.Add("x-garlerex-deviceid", cognitoAuthenticationRequest.DeviceId);
                    headersToAdd.Add("x-garlerex-appid", cognitoAuthenticationRequest.AppId);
                    headersToAdd.Add("x-garlerex-overridecustomerid", cognitoAuthenticationRequest.OverrideCustomerId);

                    // Awaited inside the try, so a non-success response, which
                    // GetWithDefaultHeaders turns into an exception, reaches the catch blocks
                    // below. The semaphore is released only after the PUT completes.
                    return await this.GetWithDefaultHeaders(connectCustomerApi, cognitoAuthenticationRequest, headersToAdd);
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerService>($"{nameof(AuthenticateCognitoUser)} - Network Connected: {App.ConnectivityTest.IsConnected}, " +
                        $"Process Server Requests: {App.ProcessServerRequests}, " +
                        "Cannot currently process Cognito Authentication Request: " +
                        $"Username: {username}");
                }
            }
            catch (Amazon.CognitoIdentity.Model.TooManyRequestsException tmre2)
            {
                // This exception is not rethrown. It is reported through AppCenterService with the
                // username in its Data, and the method then returns the empty response.
                HuntTagTooManyRequestsException htte = new HuntTagTooManyRequestsException(connectCustomerApi, $"{nameof(AuthenticateCognitoUser)} - Too Many Requests. Username: {username}", tmre2);
                htte.Data.Add("Username", username);
                AppCenterService.Current.TooManyAPIRequests(CloudWatchTags.GetCloudWatchException("APP_AUTHENTICATE_COGNITO", nameof(Amazon.CognitoIdentity.Model.TooManyRequestsException).ToUpperInvariant()), htte);
            }
            catch (Exception exc)
            {
                // Every other failure lands here and is logged, including a missing username claim
                // or an error response from the API.
                App.AppLogger.LogError<CustomerService>(exc, $"{CloudWatchTags.GetCloudWatchException("APP_AUTHENTICATE_COGNITO")} - {nameof(AuthenticateCognitoUser)} - Exception Connecting to Portal Account - Network Connected: {App.ConnectivityTest.IsConnected}, " +
                    $"Process Server Requests: {App.ProcessServerRequests}, " +
                    "Cannot currently process Cognito Authentication Request: " +
                    $"Username: {username}");
            }
            finally
            {
                mc.End($"{nameof(AuthenticateCognitoUser)} Complete");
                // Runs after mc.End so the semaphore is freed even if the timing log is reached
                // through an exception path.
                ReleaseSemaphore(_authorizerSemaphore);
            }

            // Reached when the flags block the call or any catch handled an exception.
            return new CustomerAuthenticationResponse();
        }

        /// <summary>
        /// Blocks the calling thread, not just the async flow, until the count is available.
        /// </summary>
        private void LockSemaphore(Semaphore semaphore)
        {
            semaphore.WaitOne();
        }

        private void ReleaseSemaphore(Semaphore semaphore)
        {
            semaphore.Release();
        }

        /// <summary>
        /// Returns the Value of the first claim whose Type matches exactly. If there is no such
        /// claim, FirstOrDefault yields null and reading Value throws. In AuthenticateCognitoUser
        /// that exception is logged by the general catch.
        /// </summary>
        private string GetClaimValue(JwtSecurityToken token, string type)
        {
            return token.Claims.Where(claim => claim.Type == type)
                .FirstOrDefault().Value;
        }

        /// <summary>
        /// Replaces all default headers on _httpPutClient with the given ones, PUTs the request as
        /// JSON, and reads the body as a CustomerAuthenticationResponse. A non-2xx status is logged
        /// and turned into an exception, so the parsed body is returned only on success.
        /// </summary>
        private async Task<CustomerAuthenticationResponse> GetWithDefaultHeaders(string url, CognitoAuthenticationRequest cognitoAuthenticationRequest, Dictionary<string, string> httpHeaders)
        {
            _httpPutClient.DefaultRequestHeaders.Clear();
            foreach (KeyValuePair<string, string> keyValuePair in httpHeaders)
            {
                _httpPutClient.DefaultRequestHeaders.Add(keyValuePair.Key, keyValuePair.Value);
            }

            HttpResponseMessage message  = await _httpPutClient.PutAsJsonAsync(url, cognitoAuthenticationRequest);
            // The body is parsed before the status is checked, so an error body that is not JSON
            // throws here rather than at the status check.
            CustomerAuthenticationResponse customerAuthenticationResponse = await message.Content.ReadFromJsonAsync<CustomerAuthenticationResponse>();

            if (message.IsSuccessStatusCode)
            {
                App.AppLogger.LogDebug<CustomerService>("Response Received From API: {HttpResponseMessage}.", message);
            }
            else
            {
                App.AppLogger.LogError<CustomerService>("Exception attempting to authenticate to API: {HttpResponseMessage}.", message);
                // The message includes the HttpResponseMessage text, which carries the status
                // code, for the caller's log.
                throw new Exception($"{nameof(GetWithDefaultHeaders)} - Exception attempting to authenticate to API: {message}.");
            }

            return customerAuthenticationResponse;
        }

        /// <summary>
        /// Fetches a customer by id with a GET. It returns null when the flags block the call, when
        /// the API returns no customer, or on cancellation or a Polly timeout. It throws HuntTag
        /// exceptions for unauthorized, too-many-requests and other HTTP failures, except the
        /// unknown-host case. The final line returns an empty Customer and is reached only through
        /// HttpRequestException branches that do not throw.
        /// </summary>
        public async Task<Customer> GetCustomerAsync(int customerId)
        {
            MethodContext mc = new MethodContext(App.AppLogger, _appOptions.TimeMethods);

            // Placeholder used by the HTTP exception handlers if the failure happens before the
            // URL is built.
            string url = "URL UNKNOWN";
            try
            {
                // When this returns false, only a debug line is logged and the result is null.
                if (this.CanGetCustomerAsync())
                {
                    url = this.GetApiResource(MagicValues.CUSTOMERDATA, customerId);
                    App.AppLogger.LogInformation<CustomerService>(CloudWatchTags.GetCloudWatchName("APP_CUSTOMER_DATA_REQUEST") + " - Retrieving Customer Data For Id: {Id} from {BaseUrl}{Path}", customerId, _httpGetClient.BaseAddress.AbsoluteUri, url);

                    string deviceId = App.UniqueDeviceId;

                    // The same stored JWT is sent under both the customeraccesstoken and jwttoken
                    // headers.
                    string tokenJWT = await SecureSettings.GetAPIJWT();

                    // Cleared first because the previous call's headers are still on this shared
                    // client. The savetagrequest and tagid headers are filled with the literal
                    // text "NOT APPLICABLE" for this GET.
                    _httpGetClient.DefaultRequestHeaders.Clear();

                    _httpGetClient.DefaultRequestHeaders.Add("x-garlerex-source", nameof(GetCustomerAsync));
                    _httpGetClient.DefaultRequestHeaders.Add("x-garlerex-customeraccesstoken", tokenJWT);
                    _httpGetClient.DefaultRequestHeaders.Add("x-garlerex-savetagrequest", "NOT APPLICABLE");
                    _httpGetClient.DefaultRequestHeaders.Add("x-garlerex-jwttoken", tokenJWT);
                    _httpGetClient.DefaultRequestHeaders.Add("x-garlerex-appid", _appOptions.AppId);
                    _httpGetClient.DefaultRequestHeaders.Add("x-garlerex-tagid", "NOT APPLICABLE");
                    _httpGetClient.DefaultRequestHeaders.Add("x-garlerex-deviceid", deviceId);

                    var cts = new CancellationTokenSource();
                    // A 2xx response whose body is empty or null yields a null response, and so no
                    // Customer.
                    CustomerDataResponse customerDataResponse = await _httpGetClient.GetFromJsonAsync<CustomerDataResponse>(url, cts.Token);

                    this.LogResponse(customerId, customerDataResponse);

                    // A response that parsed but reports failure is only logged. Execution
                    // continues and still returns whatever Customer it carries, which may be null.
                    if (customerDataResponse != null && !customerDataResponse.IsSuccess)
                    {
                        // Message is Base64 encoded
                        string message = Encoding.UTF8.GetString(Convert.FromBase64String(customerDataResponse.Message));
                        App.AppLogger.LogError<CustomerService>($"{nameof(GetCustomerAsync)} - CustomerDataResponse Exception: {message}. Id: {customerId}");
                    }

                    // The null-conditional covers a null response body, so c is null in that case.
                    Customer c = customerDataResponse?.Customer;
                    App.AppLogger.LogDebug<CustomerService>($"{nameof(GetCustomerAsync)} - Retrieved Customer Data For Id: {customerId}");
                    if (c != null)
                    {
                        App.AppLogger.LogDebug<CustomerService>($"{CloudWatchTags.GetCloudWatchName("APP_CUSTOMER_DATA_SUCCESS")}: {nameof(GetCustomerAsync)} - Retrieved Customer Data For Id: {customerId}\nCustomer: {c}");
                        return await Task.FromResult(c);
                    }

                    App.AppLogger.LogDebug<CustomerService>($"{CloudWatchTags.GetCloudWatchName("APP_CUSTOMER_DATA_NOT_FOUND")}: {nameof(GetCustomerAsync)} - No Customer Data Found For Id: {customerId}");
                    return await Task.FromResult((Customer)null);
                }
                else
                {
                    App.AppLogger.LogDebug<CustomerService>($"{CloudWatchTags.GetCloudWatchName("APP_CUSTOMER_DATA_NOT_FOUND")}: {nameof(GetCustomerAsync)} - Blocked from retrieving Customer Data. Network Connected: {App.ConnectivityTest.IsConnected}, Process Server Requests: {App.ProcessServerRequests}, " +
                        $"{GetCustomerConnectedInfo()} - Cannot Retrieve Customer Data Found For Id: {customerId}");
                    return await Task.FromResult((Customer)null);
                }
            }
            catch (TaskCanceledException tce)
            {
                // This catch must stay before the OperationCanceledException catch because
                // TaskCanceledException derives from it. HttpClient timeouts surface as this type.
                App.AppLogger.LogWarning<CustomerService>(tce, $"{CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_NO_CONNECTION")}: {nameof(GetCustomerAsync)} - Network Connected: {App.ConnectivityTest.IsConnected}, Process Server Requests: {App.ProcessServerRequests}, " +
                    $"{GetCustomerConnectedInfo()} - WARNING - Cannot Retrieve Customer Data Found For Id: {customerId}");
                return await Task.FromResult((Customer)null);
            }
            catch (OperationCanceledException oce)
            {
                App.AppLogger.LogWarning<CustomerService>(oce, $"{CloudWatchTags.GetCloudWatchName("APP_CUSTOMER_DATA_MISSING")}: {nameof(GetCustomerAsync)} - Network Connected: {App.ConnectivityTest.IsConnected}, Process Server Requests: {App.ProcessServerRequests}, " +
                    $"{GetCustomerConnectedInfo()} - WARNING - Cannot Retrieve Customer Data Found For Id: {customerId}");
                return await Task.FromResult((Customer)null);
            }
            catch (Polly.Timeout.TimeoutRejectedException tre)
            {
                // A Polly timeout from the client's policy pipeline is treated like a lost
                // connection, and the method returns null.
                App.AppLogger.LogWarning<CustomerService>(tre, $"{CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_POLLY_TIMEOUT")}: {nameof(GetCustomerAsync)} - Network Connected: {App.ConnectivityTest.IsConnected}, Process Server Requests: {App.ProcessServerRequests}, " +
                    $"{GetCustomerConnectedInfo()} - Cannot Retrieve Customer Data Found For Id: {customerId}");
                return await Task.FromResult((Customer)null);
            }
            catch (HttpRequestException hre)
            {
                // GetFromJsonAsync throws HttpRequestException for a non-2xx status. The status is
                // recovered by searching the message for enum names such as "Unauthorized" and
                // "TooManyRequests". The CustomerId is added to the inner exception's Data, not
                // the thrown wrapper.
                if(hre.Message.Contains(HttpStatusCode.Unauthorized.ToString()))
                {
                    HuntTagUnauthorizedException htue = new HuntTagUnauthorizedException(url, $"{CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_UNAUTHORIZED")}: {nameof(GetCustomerAsync)} - Unauthorized Call Retrieving Customer Information. Id: {customerId}", hre);
                    hre.Data.Add("CustomerId", customerId);
                    // An exception thrown inside this catch is not handled by the sibling catch
                    // (Exception) below, so it goes straight to the caller after the finally runs.
                    throw htue;
                }
                else if (hre.Message.Contains(HttpStatusCode.TooManyRequests.ToString()))
                {
                    HuntTagTooManyRequestsException htretmr = new HuntTagTooManyRequestsException(url, $"{CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_TOO_MANY_REQUESTS")}: {nameof(GetCustomerAsync)} - Too Many Requests. Id: {customerId}", hre);
                    hre.Data.Add("CustomerId", customerId);
                    throw htretmr;
                }
                else if (!hre.Message.Contains(HttpStatusCode.OK.ToString()))
                {
                    // This is a whole-message, case-insensitive equality check, not a substring
                    // match. A message of exactly "No such host is known" only logs a warning and
                    // falls through to the empty Customer at the end.
                    if(hre.Message.ToLowerInvariant().CompareTo("No such host is known".ToLowerInvariant()) == 0)
                    {
                        App.AppLogger.LogWarning<CustomerService>(hre, "{APP_CUSTOMER_DATA_UNKNOWN_HOST}: The HTTPClient call failed due to an unknown host. This can happen periodically. Logging as a warning to get a handle on why it occurs. Id: {CustomerId}", CloudWatchTags.GetCloudWatchName("APP_CUSTOMER_DATA_UNKNOWN_HOST"), customerId);
                    }
                    else
                    {
                        App.AppLogger.LogError<CustomerService>(hre, "{APP_CUSTOMER_DATA_UNAUTHORIZED}: Call Failed Retrieving Customer Information. Id: {CustomerId}", CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_UNAUTHORIZED"), customerId);
                        // Any other non-OK HTTP failure is surfaced as a
                        // HuntTagUnauthorizedException, whatever the real status was.
                        throw new HuntTagUnauthorizedException(url, $"{nameof(GetCustomerAsync)} - Unauthorized Call Retrieving Customer Information. Id: {customerId} ", hre);
                    }
                }
            }
            catch (Exception e)
            {
                // Catches everything not handled above, such as JSON or Base64 errors, logs it,
                // and rethrows the original exception.
                App.AppLogger.LogError<CustomerService>(e, "{APP_CUSTOMER_DATA_GENERAL_EXCEPTION}: Error in CustomerService.GetCustomerAsync. Id: {CustomerId}", CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_GENERAL_EXCEPTION"), customerId);
                throw;
            }
            finally
            {
                mc.End($"{nameof(GetCustomerAsync)} Complete");
            }

            // Returns a new, empty Customer rather than null, so callers can tell this path from
            // the "not found" null results.
            return await Task.FromResult(new Customer());
        }

        /// <summary>
        /// Sends one tag response and its hunted GMUs to the save-questionnaire endpoint with a
        /// PUT. It returns true only when the body reports status 200 and a "Success" header. It
        /// returns false when the flags block the call, when the call is cancelled, or when the
        /// header says Success but the status differs. Other failures are thrown.
        /// </summary>
        public async Task<bool> UploadTagResponse(TagResponse tagResponse)
        {
            MethodContext mc = new MethodContext(App.AppLogger, _appOptions.TimeMethods);

            // Built before the try so the HttpRequestException handlers can put the endpoint into
            // their exceptions.
            string saveQuestionnaireApi = this.GetPutPostApiResource(MagicValues.SAVETAGQUESTIONNAIRE);

            try
            {
                // Uses APIRequestsAreAllowed rather than the login flag checked by
                // AuthenticateCognitoUser. When any flag is false, the method skips to the final
                // return false.
                if (App.ConnectivityTest.IsConnected && App.ProcessServerRequests && App.APIRequestsAreAllowed)
                {
                    App.AppLogger.LogDebug<CustomerService>($"{CloudWatchTags.GetCloudWatchName("APP_TAG_UPLOAD_ATTEMPT")} - Starting Upload Tag Response");

                    RawSaveTagRequest rawSaveTagRequest = new RawSaveTagRequest();
                    
                    Shared.HuntTagApp.RequestResponse.SaveTagRequest saveTagRequest = new Shared.HuntTagApp.RequestResponse.SaveTagRequest();

                    App.AppLogger.LogDebug<CustomerService>("Map TagResponse to {RawSaveTagRequest}. TagResponseId: {TagResponseId}", nameof(RawSaveTagRequest), tagResponse.Id);

                    // The hunted GMUs are loaded separately through App.CustomerApi by the tag
                    // response's Id, because they are attached to the request only after the tag
                    // is mapped.
                    List<Models.GMUHunted> gmushunted = await App.CustomerApi.FindGMUSHuntedAsync(tagResponse.Id);

                    // Maps into the existing object using the profile above, which sets
                    // CustomerId, KillUnitCode, HuntNumber and OTCClassCode from the rules in that
                    // map.
                    this._mapper.Map(tagResponse, saveTagRequest);

                    List<Shared.HuntTagApp.Models.GMUHunted> mappedGMUSHunted = new List<Shared.HuntTagApp.Models.GMUHunted>();
                    // Mapped into a new list and then assigned, replacing whatever GMUSHunted the
                    // tag mapping produced.
                    this._mapper.Map(gmushunted, mappedGMUSHunted);

                    saveTagRequest.GMUSHunted = mappedGMUSHunted;
                    
                    List<Shared.HuntTagApp.Models.TransportationInfo> mappedTransporationInfo = new List<Shared.HuntTagApp.Models.TransportationInfo>();
                    this._mapper.Map(saveTagRequest.TransportationInfo, mappedTransporationInfo);

                    // DeviceId and AppId travel both in the raw request body and in the headers
                    // set below.
                    rawSaveTagRequest.DeviceId = App.UniqueDeviceId;
                    rawSaveTagRequest.AppId = _appOptions.AppId;

                    App.AppLogger.LogDebug<CustomerService>("Calling Put On {SaveQuestionnaireApi}. TagResponseId: {TagResponseId}}", saveQuestionnaireApi, tagResponse.Id);

                    string tokenJWT = await SecureSettings.GetAPIJWT();

                    string deviceId = App.UniqueDeviceId;

                    this._httpPostClient.DefaultRequestHeaders.Clear();
                    this._httpPostClient.DefaultRequestHeaders.Add("x-garlerex-source", nameof(UploadTagResponse));
                    this._httpPostClient.DefaultRequestHeaders.Add("x-garlerex-customeraccesstoken", tokenJWT);
                    this._httpPostClient.DefaultRequestHeaders.Add("x-garlerex-appid", _appOptions.AppId);
                    this._httpPostClient.DefaultRequestHeaders.Add("x-garlerex-deviceid", deviceId);
                    // The tag header and TagId come from saveTagRequest.Id, so they are set only
                    // after the mapping has filled that Id.
                    this._httpPostClient.DefaultRequestHeaders.Add("x-garlerex-tagid", saveTagRequest.Id);

                    rawSaveTagRequest.TagId = saveTagRequest.Id;
                    // The whole SaveTagRequest is serialized to a JSON string and carried inside
                    // the raw request, not sent as its own object.
                    rawSaveTagRequest.SerializedSaveTagRequest = GeneralHelper.NewtonsoftJsonStringify(saveTagRequest);

                    // The same JSON is sent a second time as a header, Base64-encoded from its
                    // UTF-8 bytes. The header must stay single-line ASCII, which raw JSON text
                    // would not guarantee.
                    string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(rawSaveTagRequest.SerializedSaveTagRequest));
                    this._httpPostClient.DefaultRequestHeaders.Add("x-garlerex-savetagrequest", encoded);

                    var cts = new CancellationTokenSource();
                    // PutAsJsonAsync does not throw on a non-2xx status. Success is decided from
                    // the JSON body below, not from the HTTP status.
                    HttpResponseMessage message = await this._httpPostClient.PutAsJsonAsync(saveQuestionnaireApi, rawSaveTagRequest, cts.Token);

                    string apiResult = await message.Content.ReadAsStringAsync();
                    // The API's own status code and headers are read from fields inside the JSON
                    // body.
                    APIResponseMessageRoot apiResponseMessage = JsonConvert.DeserializeObject<APIResponseMessageRoot>(apiResult);

                    // Both checks must pass. For example, a body with statusCode 200 and
                    // XGarlerexResponseStatus "Success" returns true.
                    if (apiResponseMessage.statusCode == (int)HttpStatusCode.OK && this.HeaderShowsSuccess(apiResponseMessage))
                    {
                        App.AppLogger.LogDebug<CustomerService>("Response Received From API: {HttpResponseMessage}. TagResponseId: {TagResponseId}", apiResult, tagResponse.Id);
                        return true;
                    }
                    else
                    {
                        // A missing or non-"Success" header throws, even when statusCode is 200;
                        // the catch (Exception) below logs and rethrows it. When the header says
                        // "Success" but statusCode is, say, 500, nothing is thrown and the method
                        // returns false.
                        if(!this.HeaderShowsSuccess(apiResponseMessage))
                        {
                            string exceptionMessage = CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_SERVICE") + $" - {nameof(UploadTagResponse)} - Exception attempting to upload TagResponseId: {tagResponse.Id} to API: {apiResult}. " +
                                $"API Status Code: {apiResponseMessage.statusCode}.";
                            App.AppLogger.LogError<CustomerService>(exceptionMessage);
                            throw new Exception(exceptionMessage);
                        }
                    }
                }
            }
            catch (OperationCanceledException oce)
            {
                // This also catches TaskCanceledException, since it derives from
                // OperationCanceledException. A timeout or cancellation is logged with the full
                // tag response and returns false instead of throwing.
                App.AppLogger.LogWarning<CustomerService>(oce,
                    $"{CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_SERVICE", nameof(OperationCanceledException).ToUpperInvariant())} - {nameof(UploadTagResponse)} - Network Connected: {App.ConnectivityTest.IsConnected}, " +
                    $"Process Server Requests: {App.ProcessServerRequests}, " + GetCustomerConnectedInfo() +
                    " - WARNING - Cannot Upload Tag Response: " + GeneralHelper.NewtonsoftJsonStringify(tagResponse) + ". " +
                    $"EXCEPTION: {GeneralHelper.NewtonsoftJsonStringify(oce)}");
                return false;
            }
            catch(HttpRequestException hre)
            {
                // The same message-text classification as in GetCustomerAsync. Here the
                // TagResponseId is stored on the thrown wrapper's Data.
                if(hre.Message.Contains(HttpStatusCode.Unauthorized.ToString()))
                {
                    HuntTagUnauthorizedException htue = new HuntTagUnauthorizedException(saveQuestionnaireApi, CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_SERVICE", nameof(HttpRequestException).ToUpperInvariant()) + $" - {nameof(UploadTagResponse)} - Unauthorized Call Saving Tag Response. TagResponseId: {tagResponse.Id}." +
                        $" EXCEPTION: {GeneralHelper.NewtonsoftJsonStringify(hre)}", hre);
                    htue.Data.Add("TagResponseId", tagResponse.Id);
                    throw htue;
                }
                else if (hre.Message.Contains(HttpStatusCode.TooManyRequests.ToString()))
                {
                    HuntTagTooManyRequestsException htretmr = new HuntTagTooManyRequestsException(saveQuestionnaireApi, CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_SERVICE", nameof(HuntTagTooManyRequestsException).ToUpperInvariant()) + $" - {nameof(UploadTagResponse)} - Too Many Requests. Id: {tagResponse.Id}." +
                        $" EXCEPTION: {GeneralHelper.NewtonsoftJsonStringify(hre)}", hre);
                    htretmr.Data.Add("TagResponseId", tagResponse.Id);
                    throw htretmr;
                }
                else if (!hre.Message.Contains(HttpStatusCode.OK.ToString()))
                {
                    // A failure whose message contains none of Unauthorized, TooManyRequests or OK
                    // is rethrown as a HuntTagUnauthorizedException. A message containing "OK"
                    // falls out of the catch and returns false.
                    App.AppLogger.LogError<CustomerService>(hre, "Call Failed Saving Tag Response. TagResponseId: {TagResponseId}", tagResponse.Id);
                    throw new HuntTagUnauthorizedException(saveQuestionnaireApi, CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_SERVICE", nameof(HuntTagUnauthorizedException).ToUpperInvariant()) + 
                        $" - {nameof(UploadTagResponse)} - Call Failed Saving Tag Response. TagResponseId: {tagResponse.Id}." + 
                        $" EXCEPTION: {GeneralHelper.NewtonsoftJsonStringify(hre)}", hre);
                }
            }
            catch (Exception e)
            {
                // The exception type's full name becomes part of the CloudWatch tag. The exception
                // is serialized to JSON twice before being logged, and the original is then
                // rethrown.
                App.AppLogger.LogError<CustomerService>(e, $"{CloudWatchTags.GetCloudWatchException("APP_CUSTOMER_DATA_SERVICE", e.GetType().FullName.ToUpperInvariant())}" +
                    $" - Error in {nameof(UploadTagResponse)}" +
                    $". TagResponseId: {tagResponse.Id}" + $". " +
                    $"Exception: {GeneralHelper.NewtonsoftJsonStringify(GeneralHelper.NewtonsoftJsonStringify(e))}");
                throw;
            }
            finally
            {
                mc.End($"{nameof(UploadTagResponse)} Complete");
            }

            // Reached when the flags block the upload, on cancellation, when the header says
            // Success but the status is not 200, or for an "OK" HttpRequestException.
            return false;
        }

        /// <summary>
        /// Builds a log fragment showing the two App flags that describe whether a customer account
        /// is linked and valid.
        /// </summary>
        private string GetCustomerConnectedInfo()
        {
            return $"Connected To Customer Account/Is Valid CustomerId: {App.ConnectedToCustomerAccount}/{App.IsValidCustomerId}";
        }

        /// <summary>
        /// All five conditions must hold. A sync lock (IsAPISyncingLocked) blocks the request even
        /// when the device is online.
        /// </summary>
        private bool CanGetCustomerAsync()
        {
            // always require customer be valid in order to retrieve from server
            return App.ConnectivityTest.IsConnected && !App.IsAPISyncingLocked && App.ProcessServerRequests && App.IsValidCustomerId && App.APIRequestsAreAllowed;
        }

        /// <summary>
        /// Logs only the response's Source. A null response is skipped so the log call cannot
        /// dereference it.
        /// </summary>
        private void LogResponse(int customerId, CustomerDataResponse customerDataResponse)
        {
            if (customerDataResponse != null)
            {
                App.AppLogger.LogDebug<CustomerService>($"{nameof(GetCustomerAsync)} - CustomerId: {customerId}, {nameof(CustomerDataResponse)}.{nameof(customerDataResponse.Source)} : {customerDataResponse.Source}");
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive. Null headers, an empty status, or "success"
        /// in lower case all count as failure.
        /// </summary>
        private bool HeaderShowsSuccess(APIResponseMessageRoot apiResponseMessage)
        {
            return apiResponseMessage.headers != null && !string.IsNullOrEmpty(apiResponseMessage.headers.XGarlerexResponseStatus)
                && apiResponseMessage.headers.XGarlerexResponseStatus == "Success";
        }

        /// <summary>
        /// Builds the customer GET URL relative to the client's BaseAddress: the lowercased
        /// CustomerApiPath, then the resource, then customerid, deviceid and appid as query values.
        /// Only the configured path is lowercased, not the resource or the query values.
        /// </summary>
        private string GetApiResource(string resource, int customerId)
        {
            // On Android and Tizen the leading slash is trimmed so the path is appended under
            // BaseAddress. For example, a CustomerApiPath of "/Api/" with resource "data" gives
            // "api/data?customerid=7&..." there, and "/api/data?customerid=7&..." on other
            // platforms.
            if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.Tizen)
            {
                // Retrieve path from configuration.  Absolute otherwise
                return $"{_appOptions.CustomerApiPath.ToLowerInvariant().TrimStart('/')}{resource}?customerid={customerId}&deviceid={App.UniqueDeviceId}&appid={_appOptions.AppId}";
            }
            else
            {
                // Retrieve path from configuration.  Absolute otherwise
                return $"{_appOptions.CustomerApiPath.ToLowerInvariant()}{resource}?customerid={customerId}&deviceid={App.UniqueDeviceId}&appid={_appOptions.AppId}";
            }
        }

        /// <summary>
        /// Concatenates BaseServiceUrl, CustomerApiPostPath and the resource, then lowercases the
        /// whole string, base URL included. For example, "Base" + "Path/" + "Res" gives
        /// "basepath/res". No separator is inserted, so the configured parts must supply their own
        /// slashes.
        /// </summary>
        private string GetPutPostApiResource(string resource)
        {
            return $"{_appOptions.BaseServiceUrl}{_appOptions.CustomerApiPostPath}{resource}".ToLowerInvariant();
        }
    }
}
