// Local stand-in for the app's outside servers on 127.0.0.1: the HuntTag backend, Cognito sign-in, SendGrid and App Store Connect sales reports.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace HuntTagApi
{
    /// <summary>
    /// Where the server listens and keeps its files. Relative defaults are under the repository root.
    /// </summary>
    public class ApiSettings
    {
        public int Port { get; set; }

        /// <summary>The working data file; the tracked seed is copied there when it is absent.</summary>
        public string DataPath { get; set; }

        public string SeedPath { get; set; }

        public string MailDir { get; set; }

        public string SalesReportsDir { get; set; }

        /// <summary>The app's appsettings.json, for its token, Cognito and SendGrid settings.</summary>
        public string AppSettingsPath { get; set; }

        /// <summary>HS256 key of the sign-in access tokens (server side only).</summary>
        public string SignInKey { get; set; }

        public static ApiSettings FromEnvironment()
        {
            return new ApiSettings
            {
                Port = int.Parse(Env("HUNTTAG_API_PORT", "5080")),
                DataPath = Env("HUNTTAG_API_DATA", RepoPath(".run/api-data.json")),
                SeedPath = RepoPath("stubs/HuntTagApi/data.json"),
                MailDir = Env("HUNTTAG_MAIL_DIR", RepoPath(".run/mail")),
                SalesReportsDir = Env("HUNTTAG_SALES_REPORTS", RepoPath("stubs/HuntTagApi/salesreports")),
                AppSettingsPath = Env("HUNTTAG_APP_SETTINGS", RepoPath("001_GARLEREXHuntTag/src/appsettings.json")),
                SignInKey = Env("HUNTTAG_SIGNIN_KEY", "hunttag-local-signin-key-0123456789abcdef")
            };
        }

        private static string Env(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>The path under the folder holding GARLEREX.HuntTag.sln, found upwards from this program or the current folder.</summary>
        public static string RepoPath(string relative)
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "GARLEREX.HuntTag.sln")))
                    {
                        return Path.Combine(dir.FullName, relative);
                    }
                }
            }
            return Path.GetFullPath(relative);
        }
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            var app = StartAsync(ApiSettings.FromEnvironment()).GetAwaiter().GetResult();
            app.WaitForShutdown();
        }

        /// <summary>Starts the server on 127.0.0.1 (port 0 picks a free one; app.Urls tells which).</summary>
        public static async Task<WebApplication> StartAsync(ApiSettings settings)
        {
            if (!File.Exists(settings.DataPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(settings.DataPath)));
                File.Copy(settings.SeedPath, settings.DataPath);
            }

            var config = AppConfig.Load(settings.AppSettingsPath, settings.SignInKey);
            var data = new DataStore(settings.DataPath);
            var customers = new CustomerEndpoints(config, data);
            var signIn = new SignInEndpoints(config, data);
            var mail = new MailEndpoint(config, settings.MailDir);
            var reports = new SalesReportsEndpoint(settings.SalesReportsDir);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, settings.Port);
                // The harvest report travels Base64-encoded in a header as well as in the body.
                options.Limits.MaxRequestHeadersTotalSize = 1024 * 1024;
                options.Limits.MaxRequestLineSize = 64 * 1024;
            });

            var app = builder.Build();
            app.MapPut("/connectcustomer", customers.ConnectCustomer);
            app.MapGet("/customerdata", customers.CustomerData);
            app.MapPut("/savetagquestionnaire", customers.SaveTagQuestionnaire);
            app.MapPost("/cognito/initiate-auth", signIn.InitiateAuth);
            app.MapPost("/cognito/respond-to-challenge", signIn.RespondToChallenge);
            app.MapPost("/v3/mail/send", mail.Send);
            app.MapGet("/v1/salesReports", reports.Get);

            await app.StartAsync();
            return app;
        }
    }
}
