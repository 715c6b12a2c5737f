using GARLEREX.AqsWebApi.SharedKernel.Interfaces;
using GARLEREX.AqsWebApi.SharedKernel.Interfaces.Repositories;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.HuntTag.Views;
using GARLEREX.HuntTag.Views.Base;
using GARLEREX.HuntTag.Views.Payments;
using GARLEREX.Shared;
using GARLEREX.Shared.HuntTagApp.Interfaces;
using GARLEREX.Shared.HuntTagApp.Interfaces.Repositories;
using GARLEREX.Shared.HuntTagApp.Services;
using GARLEREX.Shared.Interfaces.Services;
using GARLEREX.Shared.Models;
using GARLEREX.PmpApi.SharedKernel.Api;
using GARLEREX.PmpApi.SharedKernel.Interfaces; 
using GARLEREX.Shared.HuntTagApp.Repositories;
using GARLEREX.Shared.Interfaces;
using GARLEREX.Shared.ViewModels.Base;

using AutoMapper;
using AutoMapper.Extensions.Microsoft.DependencyInjection;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Polly;
using Polly.Contrib.WaitAndRetry;
using Polly.Extensions.Http;
using Polly.Timeout;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using NS = HttpClientContext;
 
namespace GARLEREX.HuntTag
{
    public partial class App : Application
    {
        #region Constructors

        /// <summary>
        /// Order matters here. The settings are loaded into Constants before SetupHostRunner,
        /// because its registrations read Constants values such as ApiUri.
        /// </summary>
        public App()
        {
            Trace.AutoFlush = true;
            Trace.WriteLine("App is starting...constructor");

            _contextForApiClients = new HttpClientContext();

            AppCenter.Start($"ios={Constants.AppCenterSecret.IosSecret};" +
                          $"android={Constants.AppCenterSecret.AndroidSecret}", typeof(Analytics), typeof(Crashes));

            InitializeComponent();

            SetupAppSettings();

            SetupHostRunner();
        }
        #endregion

        #region Properties
        /// <summary>
        /// These resolve from the container on every access. They are only usable after
        /// SetupHostRunner has set ServiceProvider.
        /// </summary>
        public static IFormFactor FormFactorTool => ServiceProvider.GetService<IFormFactor>();

        public static IHostRunner HostRunner => ServiceProvider.GetService<IHostRunner>();

        public static INavigationService NavigationService => ServiceProvider.GetService<INavigationService>();

        public static IServiceProvider ServiceProvider { get; private set; }
        #endregion

        #region Methods

        protected override void OnStart()
        {
            ConfigureAppSecrets(); // set the define _secrets & Apppcenter

            Trace.WriteLine("App is starting...OnStart");
            MainPage = new AppShell();

            // InstallAsync starts only after StartHostAsync has completed. The API check runs
            // after both.
            HostRunner.StartHostAsync().Wait();
            HostRunner.InstallAsync().Wait();

            // SECURITY-NOTE: UPDATE APP SETTINGS (CHECK IF HUNTTAG API ACCESS TOKEN IS AVAILABLE)
            ValidateApiAuthenticationOrExit();
        }

        /// <summary>
        /// These handlers are async void, so exceptions from stopping or starting the host cannot
        /// be awaited by the caller.
        /// </summary>
        protected override async void OnSleep()
        {
            await HostRunner.StopHostAsync();
        }

        protected override async void OnResume()
        {
            await HostRunner.StartHostAsync();
        }

        /// <summary>
        /// The embedded settings are copied into the app data directory so the file-based JSON
        /// provider can load them. The file is not optional, and it reloads on change.
        /// </summary>
        private void SetupAppSettings()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            var environmentName = Shared.HuntTagAppHelpers.GetEnvironmentName();

            var appSettingsJsonFileName = Shared.HuntTagAppHelpers.GetAppSettingsFilename(currentAssembly, environmentName);

            var appSettingsStream = currentAssembly.GetManifestResourceStream(appSettingsJsonFileName);
            // If the embedded resource is missing, the stream is null and StreamReader throws,
            // which stops startup.
            using var reader = new StreamReader(appSettingsStream);
            string appSettings = reader.ReadToEnd();

            var localJsonFileName = LocalAcqsAppSettingsFile(environmentName);
            File.WriteAllText(localJsonFileName, appSettings);

            var config = new ConfigurationBuilder().SetBasePath(FileSystem.AppDataDirectory)
                            .AddJsonFile(localJsonFileName, false, true)
                            .Build();

            Constants.InitializeConfiguration(config);
        }

        private void SetupHostRunner()
        {
            Trace.WriteLine("App is starting...Set up host runner");
            var serviceCollection = new ServiceCollection();
             
            // Add Logging Services
            serviceCollection.AddSingleton(HuntTagLoggingSetup.InitializeLogging());

            // Load HostRunner
            serviceCollection.AddSingleton<IHostRunner, HostRunner>();
            serviceCollection.AddTransient<ICommandLineArgumentProvider, NonIOSHostRunnerCommandLineProvider>();

            // Current Form Factor Device
            serviceCollection.AddSingleton(DeviceDisplay.MainDisplayInfo); 
            serviceCollection.AddSingleton<IFormFactor, FormFactor>();

            // App Specific Services
            serviceCollection.AddSingleton<ISettingsFile, SettingsFile>();
                    
            serviceCollection.AddSingleton<INavigationService, NavigationService>();  // PMP-424
            serviceCollection.AddSingleton<IMessageService, MessageService>();
            serviceCollection.AddSingleton<IAppStore, AppStore>();

            // Dependency Injection for DataService (Azure or AWS)
            serviceCollection.AddScoped<IDataServiceLogger, DevelopmentDataServiceLogger>();

            serviceCollection.AddScoped(sp => NCryptoApiClient.CreateApiClientAsync(Constants.ApiUri));

            serviceCollection.AddScoped<PMPApiClient>(sp => PMPApiClient.CreateApiClientAsync());
            serviceCollection.AddScoped<AcqsApiClient>(sp => AcqsApiClient.CreateApiClientAsync()); // PMP-296

            serviceCollection.AddScoped(sp => ContainerServiceLocator.ServiceContainer);
            serviceCollection.AddScoped<IDataService<DataEntry>, AwsDataService<DataEntry>>();
          
            serviceCollection.AddTransient<ConfigureHostFromOptions>();  
            serviceCollection.AddTransient<IHostOptions, IOSHostOptions>();
            serviceCollection.AddTransient<RegistrationService>();
            serviceCollection.AddTransient<IHuntTagDatabase, HuntTagDatabase>();

            serviceCollection.AddScoped<ILaunchOptions, LaunchOptions>();
            serviceCollection.AddScoped<IAppSettings, AppSettingsConfig>();

            serviceCollection.Configure<AuthenticationConfiguration>(HuntTagAppHelpers.SectionWithSubsections(typeof(AuthenticationConfiguration)));  // PMP-349
            serviceCollection.Configure<AqsMapConfiguration>(HuntTagAppHelpers.SectionWithSubsections(typeof(AqsMapConfiguration)));
            serviceCollection.Configure<FeaturesConfiguration>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(FeaturesConfiguration)));
            serviceCollection.Configure<PrintConfiguration>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(PrintConfiguration)));
            serviceCollection.Configure<ProcessConfiguration>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(ProcessConfiguration)));
            serviceCollection.Configure<ProviderAgentConfiguration>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(ProviderAgentConfiguration)));
            serviceCollection.Configure<UserInterfaceConfiguration>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(UserInterfaceConfiguration)));
            serviceCollection.Configure<DatabaseConfiguration>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(DatabaseConfiguration)));

            serviceCollection.Configure<PmpApiConfiguration>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(PmpApiConfiguration)));
            serviceCollection.Configure<AqsApiConfiguration>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(AqsApiConfiguration)));

            serviceCollection.Configure<AwsSettings>(Shared.HuntTagAppHelpers.SectionWithSubsections(typeof(AwsSettings)));

            System.Reflection.Assembly assembly = Assembly.GetExecutingAssembly();
            System.IO.Stream stream = assembly.GetManifestResourceStream(Shared.HuntTagAppHelpers.GetAppSettingsFilename(assembly));
            // Without the embedded settings, startup throws rather than run with unconfigured HTTP
            // clients.
            if (stream != null)
            {
                var configurationBuilder = new ConfigurationBuilder().AddJsonStream(stream);
                var configurationRoot = configurationBuilder.Build();
                var options = configurationRoot.GetSection(nameof(IOSHostOptions));

                serviceCollection.AddHttpClient<AcqsApiClient>();
                serviceCollection.AddHttpClient<PMPApiClient>();
                serviceCollection.AddHttpClient<NCryptoApiClient>();

                // The retry, timeout and circuit-breaker policy and the non-native handler apply
                // to the default client registration made here.
                var httpClientBuilder = serviceCollection.AddHttpClient();
                httpClientBuilder.AddPolicyHandler(_HttpClientPolicy());
                httpClientBuilder.ConfigurePrimaryHttpMessageHandler(h
                   => ContainerServiceLocator.HttpClientHandlerNonNative);
            }
            else
            {
                throw new InvalidOperationException($"Stream is null and {nameof(HttpClient)} cannot be configured.");
            }

            serviceCollection.AddSingleton<IDialogService, DialogService>();

            // Add singleton injections on new limited line License types
            
            
            
            serviceCollection.AddSingleton(new MapperConfiguration(config => { config.AddProfile(new LicenseProfile()); }).CreateMapper());

            serviceCollection.AddSingleton(sp => new MapperConfiguration(mc =>
            {
                var databaseConfiguration = sp.GetService<UserInterfaceConfiguration>();
            }).CreateMapper());

            serviceCollection.AddSingleton(sp => new MapperConfiguration(mc =>
            {
                var databaseConfiguration = sp.GetService<UserInterfaceConfiguration>();
                mc.AddProfile(new AqsHuntTagMobileProfile(databaseConfiguration));
            }).CreateMapper());

            serviceCollection.AddScoped<IMapperService, MapperService>();

            // Add Definitions for API Repositories
            serviceCollection.AddScoped<IFishLicenseRepository, FishLicenseRepository>();
            serviceCollection.AddScoped<ISiteSettingsRepository, SiteSettingsRepository>();

            serviceCollection.AddScoped<ISpeciesRepository, SpeciesRepository>();

            serviceCollection.AddScoped<IWildlifeLicenseRepository, WildlifeLicenseRepository>();
            serviceCollection.AddScoped<ILicensePriceRepository, LicensePriceRepository>();
            serviceCollection.AddScoped<ICardPOSRepository, CardPOSRepository>();


            // Add Header Token
            serviceCollection.AddSingleton<IHttpClientContext>(NS.HttpClientContext.Instance);

            // Views
            serviceCollection.AddSingleton<AutoResponderOverlay>();

            // Xamarin Classes
            serviceCollection.BuildServiceProvider();
            // ContainerServiceLocator and the app store are set up only after the final provider
            // is built, so they resolve from this provider.
            ServiceProvider = serviceCollection.BuildServiceProvider();

            
            ContainerServiceLocator.ServiceContainer = ServiceProvider.GetService<ServiceContainerBuilder>(); // PMP-349

            // The cast holds because IAppStore is registered as AppStore. Load runs once, at the
            // end of setup.
            AppStore appStore = (AppStore)ServiceProvider.GetService<IAppStore>();

            appStore.Load();

            Trace.WriteLine("App is starting...end the setup hostrunner");
        }

        /// <summary>
        /// The circuit breaker is outermost, then one timeout around the whole retry sequence, with
        /// retry innermost. The breaker opens for 10 s once the failure ratio reaches the threshold
        /// within 15 s, but only after at least 15 calls. Retry makes up to 5 attempts, with
        /// jittered delays whose first median is 1 s.
        /// </summary>
        private static IAsyncPolicy<HttpResponseMessage> _HttpClientPolicy()
        {
            ConfigureAppSecrets(); //  conig timeout 

            var delay = Backoff.DecorrelatedJitterBackoffV2(
                medianFirstRetryDelay: TimeSpan.FromSeconds(1),
                retryCount: 5);

            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .Or<FileNotFoundException>()
                .OrInner<WebException>()
                .OrInner<TimeoutRejectedException>()
                .AdvancedCircuitBreakerAsync(
                    failureThreshold: Constants.FileNotFoundFailureThreshold,
                    samplingDuration: TimeSpan.FromSeconds(15),
                    minimumThroughput: 15,
                    durationOfBreak: TimeSpan.FromSeconds(10))
                .WrapAsync(Policy.TimeoutAsync<HttpResponseMessage>(
                    seconds: Constants.HttpClientTimeout, TimeoutStrategy.Optimistic))
                .WrapAsync(HttpPolicyExtensions
                        .HandleTransientHttpError()
                        .WaitAndRetryAsync(delay, onRetry: OnRetry));
        }

        /// <summary>
        /// Each retry appends four lines and a blank line to the log file.
        /// </summary>
        private static void OnRetry(DelegateResult<HttpResponseMessage> response, TimeSpan timeSpan, int retryCount, Context context)
        {
            string logPath = @"/Users/sample.user/Desktop/Temp/AcqsHangTestLog.txt";

            var timestamp = DateTime.Now.ToString("s");
            string[] lines = {
                $"Timestamp: {timestamp}",
                $"OperationKey: {context.OperationKey}",
                $"TimeSpan: {timeSpan}",
                $"SerializedByteArray: {response.Result?.Content?.ToString()}"
            };

            using StreamWriter outputFile = new StreamWriter(logPath, append: true);

            foreach (string line in lines)
                outputFile.WriteLine(line);

            outputFile.WriteLine();
        }
        #endregion
    }
}
