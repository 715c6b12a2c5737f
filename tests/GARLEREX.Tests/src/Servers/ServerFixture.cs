using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using HuntTagApi;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace GARLEREX.Tests.Servers
{
    /// <summary>
    /// The HuntTagApi server on a free loopback port, with a working copy of the seed data and its
    /// own mail folder, shared by the server tests. The Cognito client stand-in is pointed at it.
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "hunttag-api-" + Guid.NewGuid().ToString("N"));
        private WebApplication _app;

        public ApiSettings Settings { get; private set; }
        public AppConfig Config { get; private set; }
        public string BaseUrl { get; private set; }
        public HttpClient Http { get; private set; }

        public async Task InitializeAsync()
        {
            Settings = ApiSettings.FromEnvironment();
            Settings.Port = 0;
            Settings.DataPath = Path.Combine(_dir, "data.json");
            Settings.MailDir = Path.Combine(_dir, "mail");
            _app = await Program.StartAsync(Settings);
            BaseUrl = _app.Urls.First() + "/";
            Config = AppConfig.Load(Settings.AppSettingsPath, Settings.SignInKey);
            Http = new HttpClient { BaseAddress = new Uri(BaseUrl) };
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_COGNITO_IDENTITY_PROVIDER", BaseUrl);
        }

        public async Task DisposeAsync()
        {
            Http.Dispose();
            await _app.DisposeAsync();
            Directory.Delete(_dir, true);
        }
    }

    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<ServerFixture>
    {
    }
}
