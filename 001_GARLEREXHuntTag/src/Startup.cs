/*
 * Builds the app's dependency-injection host from two JSON files embedded in the assembly, and
 * keeps the resulting provider, bound option objects and environment name as static state. Init
 * feeds the resource streams into host configuration. While configuring services it binds and
 * checks the options, starts AppCenter, sets up Serilog on iOS, and registers the data, API and
 * email services plus an HTTP client with retry and timeout policies. After the build it copies
 * several resolved services onto static App members and returns the customer API. The static
 * option properties stay null until the options step inside Init has run.
 */
using System;
using System.Collections.Generic;
using Amazon.Extensions.NETCore.Setup;
using AutoMapper;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Configuration;
using GARLEREX.HuntTag.Data;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Services;
using GARLEREX.Library.Code.Services;
using GARLEREX.Library.ContactMechanisms;
using GARLEREX.Library.Diagnostics;
using GARLEREX.Library.Helpers;
using GARLEREX.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Polly;
using Polly.Extensions.Http;
using SendGrid.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;
using Xamarin.Essentials;

namespace GARLEREX.HuntTag
{
    public static class Startup
    {
        public static IServiceProvider ServiceProvider { get; private set; }
        /// <summary>
        /// Set to an empty configuration at the start of Init, then replaced with the host's
        /// configuration in AddConfig.
        /// </summary>
        public static IConfiguration Configuration;

        private static AppOptions _appOptions;
        public static AppOptions AppOptions => _appOptions;

        private static SendGridOptions _sendGridOptions;
        public static SendGridOptions SendGridOptions => _sendGridOptions;

        private static CognitoOptions _cognitoOptions;
        public static CognitoOptions CognitoOptions => _cognitoOptions;

        private static TokenAuthenticationOptions _tokenAuthenticationOptions;
        public static TokenAuthenticationOptions TokenAuthenticationOptions => _tokenAuthenticationOptions;

        private static string _environment;
        public static string Environment => _environment;

        public static ICustomerApi Init()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            LoggingHelper.AddStopwatch("DEPENDENCY_INJECTION");
            LoggingHelper.AddStopwatch("DEPENDENCY_INJECTION_SETTINGS");

            // Both streams stay open until Build returns, because the JSON sources are read while
            // the host is built inside this block.
            using (var appsettingsStream = GeneralHelper.GetStreamFromResource(assembly, "GARLEREX.HuntTag.appsettings.json"))
            using (var personaldefaultStream = GeneralHelper.GetStreamFromResource(assembly, "GARLEREX.HuntTag.personaldefaults.json"))
            {
                LoggingHelper.Stop("DEPENDENCY_INJECTION_SETTINGS", "Init - GetManifestResourceStreams");

                // Placeholder so Configuration is non-null during the build; AddConfig overwrites
                // it with the real host configuration.
                Configuration = new ConfigurationBuilder().Build();
                var host = new HostBuilder()
                .ConfigureHostConfiguration(config =>
                {
                    // Supplies a ContentRoot key/value pair to host configuration, pointing at the
                    // app's data directory.
                    config.AddCommandLine(new[]
                    {
                        "ContentRoot=" + FileSystem.AppDataDirectory
                    });

                    config.AddJsonStream(appsettingsStream);
                    // Added after appsettings, so any key present in both files takes the value
                    // from personaldefaults.
                    config.AddJsonStream(personaldefaultStream);
                })
                .ConfigureServices((ctx, services) =>
                {
                    // Must run before ConfigureHttpService and AddConfig, since those read
                    // _appOptions and _sendGridOptions. It throws when verification fails, which
                    // aborts Init.
                    AddOptionsConfig(ctx, services);

                    // This will initialize the AppCenter services.
                    ConfigureAppCenter(services);

                    // Configure Serilog.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        // Only iOS sets up Serilog here; on other platforms Log.Logger is left
                        // untouched by this method.
                        var logger = ConfigureLogging(ctx);
                        logger.LogDebug("Initializing Hunt App", typeof(Startup));
                    }

                    // Configure the services that should be used in application
                    AddConfig(ctx, services);

                    ConfigureHttpService(services);

                    services.AddSingleton<ILoginManager, LoginManager>();
                }).Build();

                // Replaces the provisional provider that AddOptionsConfig built for option
                // checking.
                ServiceProvider = host.Services;
                App.LoginManager = host.Services.GetService<ILoginManager>();
                App.AWSRegion = ((AWSOptions)host.Services.GetService(typeof(AWSOptions))).Region;
                var api = host.Services.GetService<ICustomerApi>();
                // Keeps a ConnectivityTest already assigned to App, resolving the host's singleton
                // only when none exists.
                App.ConnectivityTest = (App.ConnectivityTest == null) ? host.Services.GetService<ConnectivityTest>() : App.ConnectivityTest;
                App.ElectronicCommunication = host.Services.GetService<IElectronicCommunication>();
                App.OverrideConfiguration = host.Services.GetService<IOverrideConfiguration>();
                LoggingHelper.Stop("DEPENDENCY_INJECTION", "Init - Returns: ICustomerApi");
                return api;
            }
        }

        private static void ConfigureAppCenter(IServiceCollection services)
        {
            services.AddSingleton<AppCenterService>();
            // Builds a separate provider solely to construct AppCenterService immediately. That
            // instance is not the singleton the final host would hand out, because each built
            // provider keeps its own singletons.
            var build = services.BuildServiceProvider(); // Forces a service build  
            build.GetService(typeof(AppCenterService));
        }

        private static IFrameworkLogger ConfigureLogging(HostBuilderContext ctx)
        {
            Log.Logger = App.SetupStandardSerilogCloudWatch();
            var logger = new SerilogLogger();
            logger.Init(Log.Logger);
            return logger;
        }

        private static void ConfigureHttpService(IServiceCollection services)
        {
            // Retries on transient HTTP failures or timeout rejections, up to HttpClientRetries
            // extra attempts. For example, 3 gives at most 4 requests.
            var policyAsync = HttpPolicyExtensions.HandleTransientHttpError().Or<Polly.Timeout.TimeoutRejectedException>()
                           .RetryAsync(_appOptions.HttpClientRetries);

            // Added after the retry handler, so it is the inner policy. Each attempt gets its own
            // timeout, and its TimeoutRejectedException is caught and retried by the outer policy.
            var timeoutPolicy = Polly.Policy.TimeoutAsync<System.Net.Http.HttpResponseMessage>(_appOptions.HttpClientTimeoutSeconds);

            //Add the retry policy
            services.AddHttpClient("CustomerServiceHttpClientName", c =>
            {
                // new Uri throws if BaseServiceUrl is missing or not an absolute URI. That failure
                // surfaces when the named client is first created.
                c.BaseAddress = new Uri(_appOptions.BaseServiceUrl);
            }).AddPolicyHandler(policyAsync).AddPolicyHandler(timeoutPolicy);
        }

        private static void AddOptionsConfig(HostBuilderContext ctx, IServiceCollection services)
        {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));

            _environment = ctx.Configuration.GetValue<string>("Environment");

            // Reads region and profile settings from the AWS section. Init later reads the region
            // back from the registered AWSOptions.
            var awsOptions = ctx.Configuration.GetAWSOptions("AWS");
            services.AddDefaultAWSOptions(awsOptions);

            var appCenterOptions = new AppCenterOptions();
            _cognitoOptions = new CognitoOptions();
            _tokenAuthenticationOptions = new TokenAuthenticationOptions();
            _sendGridOptions = new SendGridOptions();
            _appOptions = new AppOptions();

            // JWKS is bound as a list and registered as List<JWKSOptions>, so consumers must ask
            // for that exact type.
            var jwk = new List<JWKSOptions>();

            ctx.Configuration.GetSection("App").Bind(_appOptions);
            ctx.Configuration.GetSection("Cognito").Bind(_cognitoOptions);
            ctx.Configuration.GetSection("TokenAuthenticationOptions").Bind(_tokenAuthenticationOptions);
            ctx.Configuration.GetSection("AppCenter").Bind(appCenterOptions);
            ctx.Configuration.GetSection("SendGrid").Bind(_sendGridOptions);
            ctx.Configuration.GetSection("JWKS").Bind(jwk);

            // The same instances back the static properties and the container registrations, so
            // both views see identical values.
            services.AddSingleton(_appOptions);
            services.AddSingleton(_cognitoOptions);
            services.AddSingleton(_tokenAuthenticationOptions);
            services.AddSingleton(appCenterOptions);
            services.AddSingleton(_sendGridOptions);
            services.AddSingleton(jwk);
            services.AddScoped<ICognitoService, CognitoService>();

            services.AddSingleton<IOverrideConfiguration, DynamoDbOverrideConfiguration>();

            // This provider checks the options before the host exists; Init replaces it with the
            // host's provider once the host is built.
            ServiceProvider = services.BuildServiceProvider();
            // Throws NullReferenceException on bad configuration before any other service is
            // registered.
            VerifyOptions(ServiceProvider);
        }

        private static void VerifyOptions(IServiceProvider serviceProvider)
        {
            var appOptions = serviceProvider.GetService<AppOptions>();
            var cognitoOptions = serviceProvider.GetService<CognitoOptions>();
            var tokenAuthenticationOptions = serviceProvider.GetService<TokenAuthenticationOptions>();
            var appCenterOptions = serviceProvider.GetService<AppCenterOptions>();
            var sendGridOptions = serviceProvider.GetService<SendGridOptions>();

            // Missing or empty AWSAccessKey or AWSSecretKey in the App section makes this throw.
            if (appOptions == null || string.IsNullOrEmpty(appOptions.AWSAccessKey) || string.IsNullOrEmpty(appOptions.AWSSecretKey) ||
                cognitoOptions == null || tokenAuthenticationOptions == null || appCenterOptions == null || sendGridOptions == null)
            {
                throw new NullReferenceException("One of the configuration sections resulted in a null object. The E-Tag App cannot continue until this is corrected");
            }
        }

        private static IConfigurationSection GetSection(HostBuilderContext ctx, string name) => ctx.Configuration.GetSection(name);

        private static void AddConfig(HostBuilderContext ctx, IServiceCollection services)
        {
            services.AddSendGrid(options =>
            {
                // Runs when SendGrid options are resolved, reading the static field that
                // AddOptionsConfig has already bound.
                options.ApiKey = _sendGridOptions.APIKey;
            });

            services.AddSingleton<ConnectivityTest>();
            services.AddSingleton<IElectronicCommunication, SendGridElectronicCommunication>();

            services.AddSingleton<ICustomerData, CustomerData>();
            services.AddSingleton<ICustomerService<Models.Customer>, CustomerService>();
            // Resolved and returned by Init as the app's entry point into customer operations.
            services.AddSingleton<ICustomerApi, CustomerApi>();

            services.AddAutoMapper(System.Reflection.Assembly.GetExecutingAssembly());
            // From here on Configuration holds the combined host configuration, including both
            // embedded JSON files.
            Configuration = ctx.Configuration;
        }
    }
}
