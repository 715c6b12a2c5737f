using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HuntTagApi;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace GARLEREX.Tests.Servers
{
    /// <summary>
    /// The HuntTagApi server on a free loopback port, with a working copy of the seed data and its
    /// own mail folder, shared by the server tests.
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "hunttag-api-" + Guid.NewGuid().ToString("N"));
        private WebApplication _app;

        public ApiSettings Settings { get; private set; }
        public string BaseUrl { get; private set; }

        public async Task InitializeAsync()
        {
            Settings = ApiSettings.FromEnvironment();
            Settings.Port = 0;
            Settings.DataPath = Path.Combine(_dir, "data.json");
            Settings.MailDir = Path.Combine(_dir, "mail");
            _app = await Program.StartAsync(Settings);
            BaseUrl = _app.Urls.First() + "/";
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
            Directory.Delete(_dir, true);
        }
    }

    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<ServerFixture>
    {
    }
}
