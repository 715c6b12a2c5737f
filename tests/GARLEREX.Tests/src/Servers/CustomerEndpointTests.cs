using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Services;
using GARLEREX.Library.Helpers;
using GARLEREX.Shared.HuntTagApp.RequestResponse;
using GARLEREX.Shared.HuntTagApp.Security;
using Newtonsoft.Json;
using Xunit;

namespace GARLEREX.Tests.Servers
{
    /// <summary>connectcustomer, customerdata and savetagquestionnaire, called and read as CustomerService does.</summary>
    [Collection("Servers")]
    public class CustomerEndpointTests
    {
        private readonly ServerFixture _server;

        public CustomerEndpointTests(ServerFixture server)
        {
            _server = server;
        }

        private async Task<CustomerAuthenticationResponse> Connect(string accessToken)
        {
            var request = new CognitoAuthenticationRequest { JWTToken = accessToken, DeviceId = "device-1", AppId = "HuntTag", OverrideCustomerId = "" };
            var response = await _server.Http.PutAsJsonAsync("connectcustomer", request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadFromJsonAsync<CustomerAuthenticationResponse>();
        }

        private Task<HttpResponseMessage> GetCustomer(string token, int customerId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"customerdata?customerid={customerId}&deviceid=device-1&appid=HuntTag");
            request.Headers.Add("x-garlerex-customeraccesstoken", token);
            return _server.Http.SendAsync(request);
        }

        private async Task<APIResponseMessageRoot> Save(string token, string tagId, int customerId, string headerReport = null)
        {
            var report = new SaveTagRequest { Id = tagId, CustomerId = customerId, DidHunt = true, DidTagAnimal = true, TaggedOn = new DateTime(2026, 12, 14, 9, 30, 0) };
            var raw = new RawSaveTagRequest { DeviceId = "device-1", AppId = "HuntTag", TagId = tagId, SerializedSaveTagRequest = report.NewtonsoftJsonStringify() };
            var request = new HttpRequestMessage(HttpMethod.Put, "savetagquestionnaire") { Content = JsonContent.Create(raw) };
            request.Headers.Add("x-garlerex-customeraccesstoken", token);
            request.Headers.Add("x-garlerex-tagid", tagId);
            request.Headers.Add("x-garlerex-savetagrequest", Convert.ToBase64String(Encoding.UTF8.GetBytes(headerReport ?? raw.SerializedSaveTagRequest)));
            var response = await _server.Http.SendAsync(request);
            return JsonConvert.DeserializeObject<APIResponseMessageRoot>(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ConnectCustomerSwapsTheSignInTokenForTheCustomerToken()
        {
            var answer = await Connect(_server.Config.SignInTokens("hunter1").access);

            Assert.True(answer.IsAuthenticated);
            Assert.Equal("Local", answer.AuthenticationSource);
            var claims = TokenHelper.GetClaimsPrincipalFromToken(answer.CustomerAccessToken, "local-dev-secret-please-change-0123456789", "hunttag-local");
            Assert.Equal("1001", claims.FindFirst(CustomerClaimType.Id).Value);
        }

        [Theory]
        [InlineData("nobody")]
        [InlineData(null)]
        public async Task ConnectCustomerRefusesUnknownUsersAndBadTokens(string username)
        {
            var token = username == null ? _server.Config.SignInTokens("hunter1").access + "x" : _server.Config.SignInTokens(username).access;
            var answer = await Connect(token);

            Assert.False(answer.IsAuthenticated);
            Assert.Equal(1, answer.AuthenticationFailedReasonCode);
            Assert.Null(answer.CustomerAccessToken);
        }

        [Fact]
        public async Task CustomerDataServesTheTokensCustomerOnly()
        {
            var token = _server.Config.CustomerToken(1001, "device-1");
            var data = await (await GetCustomer(token, 1001)).Content.ReadFromJsonAsync<CustomerDataResponse>();

            Assert.True(data.IsSuccess);
            Assert.Equal("Local", data.Source);
            Assert.Single(data.Customer.Addresses);
            Assert.Equal(2, data.Customer.Licenses.Count);
            var otc = Assert.Single(data.Customer.Tags, t => !t.IsDrawHunt);
            Assert.NotEmpty(otc.OTCArcheryWeaponCodes);
            Assert.NotEmpty(otc.GMUS);
            Assert.NotEmpty(otc.SubSpecies);
            Assert.Contains(otc.SpeciesClass, c => c.IsAntlered);
            var dependent = Assert.Single(data.Customer.Dependents);
            Assert.Equal(1001, dependent.ParentId);
            Assert.NotEmpty(dependent.Tags);

            Assert.Equal(HttpStatusCode.Unauthorized, (await GetCustomer(token + "x", 1001)).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await GetCustomer(token, 2001)).StatusCode);
        }

        [Fact]
        public async Task SaveTagUpsertsTheCustomersAndDependentsTagsOnly()
        {
            var token = _server.Config.CustomerToken(1001, "device-1");

            foreach (var tagId in new[] { "T-1001-ELK", "T-1001-ELK", "T-1002-DEER" })
            {
                var saved = await Save(token, tagId, 1001);
                Assert.Equal(200, saved.statusCode);
                Assert.Equal("Success", saved.headers.XGarlerexResponseStatus);
            }
            var file = JsonNode.Parse(File.ReadAllText(_server.Settings.DataPath));
            Assert.Single(file["tagResponses"].AsArray(), r => (string)r["id"] == "T-1001-ELK");
            var data = await (await GetCustomer(token, 1001)).Content.ReadFromJsonAsync<CustomerDataResponse>();
            Assert.True(data.Customer.Tags.Single(t => t.Id == "T-1001-ELK").IsTagUsed);

            var refused = new[]
            {
                (await Save(token, "T-2001-ELK", 1001), 403),
                (await Save(token, "T-1001-ELK", 1001, headerReport: "{}"), 400),
                (await Save(token + "x", "T-1001-ELK", 1001), 401)
            };
            foreach (var (answer, status) in refused)
            {
                Assert.Equal(status, answer.statusCode);
                Assert.Equal("Failure", answer.headers.XGarlerexResponseStatus);
                Assert.NotEmpty(answer.headers.XGarlerexResponseException);
            }
        }
    }
}
