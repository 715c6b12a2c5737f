/*
 * Bootstraps the Xamarin.Forms application and holds its process-wide static state. The
 * constructor loads XAML, registers two customer card control templates built in code, fixes the
 * UI culture to en-US and installs the AppShell. It then runs Init, which starts the customer API,
 * sets global AWS SDK options, clears the API-sync flag, starts shake detection and hands crash
 * reporting to the shell. SetupStandardSerilogCloudWatch builds a Serilog logger whose level lives
 * in a shared LoggingLevelSwitch. UpdateOverrideSettings later fetches an override Document and
 * pushes its values into those switches, Startup.AppOptions, Preferences and the static flags.
 * Customer id and date override are read synchronously from secure settings on every access, and
 * the navigation and alert helpers call Shell directly on the main thread or queue the call there
 * from other threads.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using AutoMapper;

using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.Settings;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.HuntTag.Services;
using GARLEREX.HuntTag.Views;
using GARLEREX.Library.ContactMechanisms;
using GARLEREX.Library.Diagnostics;
using GARLEREX.Library.Helpers;
using GARLEREX.Shared.HuntTagApp;
using GARLEREX.Shared.HuntTagApp.CloudWatch;

using Amazon;
using Amazon.CloudWatchLogs;
using Amazon.DynamoDBv2.DocumentModel;

using Newtonsoft.Json;

using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.AwsCloudWatch;
using Serilog.Sinks.AwsCloudWatch.LogStreamNameProvider;

using SQLite;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace GARLEREX.HuntTag
{
    public partial class App : Application
    {
        /// <summary>
        /// Backing field for Mapper; it stays null until Mapper is first read.
        /// </summary>
        private static AutoMapper.IMapper mapper;

        /// <summary>
        /// Resolved from Startup.ServiceProvider on first read and cached in the field. Because ??=
        /// only assigns when the field is null, a null result from the container leaves the field
        /// null, and the lookup is repeated on the next read.
        /// </summary>
        public static IMapper Mapper => mapper ??= Startup.ServiceProvider.GetService<IMapper>();
        /// <summary>
        /// Set by SetupLogger or SetupiOSLogger. Start, IsAPISyncingLocked, ChangeLogLevel, the
        /// override updates and the navigation helpers call it without a null check, so one of
        /// those setups has to run first.
        /// </summary>
        public static IFrameworkLogger AppLogger;
        /// <summary>
        /// Created only by SetupStandardSerilogCloudWatch from AppOptions.LogLevel. The same
        /// instance gates the logger and its console sink, so ChangeLogLevel changes live output
        /// without rebuilding anything. ChangeLogLevel dereferences it, so it must not run before
        /// that setup.
        /// </summary>
        private static LoggingLevelSwitch loggingLevelSwitch;
        /// <summary>
        /// Created alongside loggingLevelSwitch from AppOptions.DatabaseLogLevel, and changed only
        /// through ChangeDatabaseLogLevel.
        /// </summary>
        private static LoggingLevelSwitch databaseLoggingLevelSwitch;

        private static ICustomerApi _customerApi;
        /// <summary>
        /// Assigned once in Init from the value Startup.Init returns; until then it holds the
        /// static default of null.
        /// </summary>
        public static ICustomerApi CustomerApi => _customerApi;
        /// <summary>
        /// ConfigureAWS reads SystemName from this value during Init, so it has to be assigned by
        /// the time Init reaches that call.
        /// </summary>
        public static Amazon.RegionEndpoint AWSRegion { get; internal set; }

        /// <summary>
        /// Its IsConnected value gates both the override-settings fetch and the offline check in
        /// CanPerformAction.
        /// </summary>
        public static ConnectivityTest ConnectivityTest;

        // The next are to manage the notifications
        public static string UniqueDeviceId;
        public static CrossPlatform.INotificationManager NotificationManager;

        public static IElectronicCommunication ElectronicCommunication;

        /// <summary>
        /// Supplies the override Document and the typed getters that the Update methods call. Each
        /// call passes the current value as its last argument.
        /// </summary>
        public static IOverrideConfiguration OverrideConfiguration;

        public static ILoginManager LoginManager;

        private static Customer _currentCustomer;

        public static AppShell CurrentAppShell => (AppShell)Application.Current.MainPage;

        /// <summary>
        /// A plain stored value, separate from CurrentCustomerId, which comes from secure settings.
        /// HandleTagsNoDataNavigation picks its route from this object.
        /// </summary>
        public static Customer CurrentCustomer
        {
            get => _currentCustomer;
            set
            {
                _currentCustomer = value;
            }
        }
        /// <summary>
        /// Parses the secure-settings id on every read. A missing or non-numeric value makes
        /// int.TryParse yield 0, so "42" gives 42, while "abc" or null gives 0.
        /// </summary>
        public static int CurrentCustomerId
        {
            get
            {
                int.TryParse(_currentCustomerId, out int currId);
                return currId;
            }
        }
        /// <summary>
        /// True only for a positive parsed id. "7" counts as valid, while "0", "-3" and unparseable
        /// text do not. Each read repeats the secure-settings lookup.
        /// </summary>
        public static bool IsValidCustomerId
        {
            get
            {
                int.TryParse(_currentCustomerId, out int currId);
                return currId > 0;
            }
        }
        public static int DatabaseCustomerId { get; internal set; }

        /// <summary>
        /// Every read waits synchronously on SecureSettings.GetCustomerId through Result. Nothing
        /// is cached, so a stored change shows on the next read, at the cost of one lookup per
        /// access.
        /// </summary>
        private static string _currentCustomerId
        {
            get
            {
                return SecureSettings.GetCustomerId().Result;
            }
        }

        /// <summary>
        /// Optional date override from secure settings, read the same way on each access. An empty
        /// value means the real date is used.
        /// </summary>
        private static string _currentDate
        {
            get
            {
                return SecureSettings.GetCurrentDate().Result;
            }
        }

        /// <summary>
        /// Any non-empty text counts as fake, even if it does not parse as a date; CurrentDate then
        /// still returns today.
        /// </summary>
        public static bool IsFakeCurrentDate => !string.IsNullOrEmpty(_currentDate);

        /// <summary>
        /// Returns the parsed override, so "2021-09-01" gives 2021-09-01 at midnight. An empty or
        /// unparseable value falls back to today's local date at midnight.
        /// </summary>
        public static DateTime CurrentDate
        {
            get {
                if (DateTime.TryParse(_currentDate, out DateTime fakeDate))
                {
                    return fakeDate;
                }

                return DateTime.Now.Date;
            }
            
        }

        /// <summary>
        /// Joins the possibly faked date with the real local clock time. For example, a fake date
        /// of 2020-01-15 read at 14:05:09.250 gives 2020-01-15 14:05:09.250. The clock is read
        /// once, and without a fake date the date comes from that same reading, so the parts
        /// cannot straddle an hour or midnight.
        /// </summary>
        public static DateTime CurrentDateTime
        {
            get {
                DateTime now = DateTime.Now, date = IsFakeCurrentDate ? CurrentDate : now;
                return new DateTime(date.Year, date.Month, date.Day, now.Hour, now.Minute, now.Second, now.Millisecond);
            }
        }

        /// <summary>
        /// Reads the flag twice, once for the debug line and once for the result. A lock change
        /// between the two reads can make the log disagree with the returned value.
        /// </summary>
        public static bool IsAPISyncingLocked
        {
            get
            {
                AppLogger.LogDebug($"{nameof(IsLockedAPI)}: {IsLockedAPI()}", null);

                return IsLockedAPI();
            }
        }

        /// <summary>
        /// Sets the Interlocked flag to 1. While it is set, HandleTagsNoDataNavigation skips its
        /// navigation unless the caller asks to override.
        /// </summary>
        public static void LockAPISyncing()
        {
            LockAPI();
        }

        /// <summary>
        /// Resets the flag to 0; Init calls this during startup.
        /// </summary>
        public static void UnlockAPISyncing()
        {
            UnlockAPI();
        }
        private static Semaphore _overrideSettingsSemaphore;

        public static Semaphore OverrideSettingsSemaphore
        {
            get
            {
                // Created lazily with one slot, shared by every caller in this process (.NET on
                // Linux has no named semaphores). The lazy creation is not guarded, so two threads
                // reaching it at the same moment could each create their own instance.
                _overrideSettingsSemaphore ??= new Semaphore(initialCount: 1, maximumCount: 1);
                return _overrideSettingsSemaphore;
            }
        }

        public static bool ResettingDataStore { get; set; }
        /// <summary>
        /// Backed by _processServerRequests, which starts true.
        /// </summary>
        public static bool ProcessServerRequests
        {
            get => _processServerRequests;
            set
            {
                _processServerRequests = value;
            }
        }

        /// <summary>
        /// Forwards the exception and message to AppCenterService, with the caller's member, file
        /// and line filled in by the compiler attributes. When AppCenterService.Current is null the
        /// call is skipped and nothing is recorded.
        /// </summary>
        public static void HandleException(System.Exception ex, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            AppCenterService.Current?.LogException(ex, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// InitializeComponent runs first so the XAML resource dictionary exists before the two
        /// templates are added to it. MainPage is set to an AppShell before Init because Init's
        /// crash check goes through CurrentAppShell, which casts MainPage to AppShell.
        /// </summary>
        public App()
        {
            InitializeComponent();
            // The ControlTemplate factory runs each time the template is applied, so every
            // templated control gets its own freshly built card rather than a shared view tree.
            Resources["CustomerIdentificationParentTemplate"] = new ControlTemplate(() => new CustomerCardTemplate().LoadDataTemplate());
            Resources["CustomerIdentificationDependentTemplate"] = new ControlTemplate(() => new CardTemplateFactory().LoadDataTemplate());

            VersionTracking.Track();
            // Both the thread's UI culture and the resource class culture are fixed to en-US, so
            // AppResources strings resolve in English whatever the device language. The thread's
            // formatting culture (CurrentCulture) is left unchanged.
            var cul = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentUICulture = cul;
            AppResources.Culture = cul;
            MainPage = new AppShell();

            Init();
        }

        public static void Start()
        {
            // Start returns as soon as the check below is queued on the thread pool. The check is
            // not awaited, so its exceptions are not observed here.
            AppLogger.LogDebug<App>("The UniqueDeviceId Is: {UniqueDeviceId}", UniqueDeviceId);

            _ = Task.Run(() => { return HandleMismatchingEnvironments(); } );
        }

        /// <summary>
        /// For Android 
        /// </summary>
        /// <param name="platformLogger"></param>
        public void SetupLogger(ILogger platformLogger)
        {
            // Wraps the platform Serilog logger in the library's SerilogLogger and publishes it as
            // AppLogger. SetupiOSLogger does the same from a static context; whichever runs last
            // wins.
            var logger = new GARLEREX.Library.Diagnostics.SerilogLogger();
            logger.Init(platformLogger);

            AppLogger = logger;
        }

        /// <summary>
        /// For iOS
        /// </summary>
        /// <param name="platformLogger"></param>
        public static void SetupiOSLogger(ILogger platformLogger)
        {
            var logger = new GARLEREX.Library.Diagnostics.SerilogLogger();
            logger.Init(platformLogger);

            AppLogger = logger;
        }

        public static string GetLogStreamProvider()
        {
            // Builds the stream-name suffix: device "abc" with customer id 42 gives "abc_42", and
            // an id of 0 or an unparseable id gives "abc_UNKNOWN". It uses UniqueDeviceId as it
            // stands, so InitializeDeviceId has to run first.
            string customerId = "UNKNOWN";
            if (CurrentCustomerId > 0)
            {
                customerId = string.Format("{0}", CurrentCustomerId);
            }

            return UniqueDeviceId + "_" + customerId;
        }

        public static Serilog.ILogger SetupStandardSerilogCloudWatch()
        {
            // The group name is the configured prefix plus the environment; GetCloudWatchOptions
            // lowercases it. Because the device id is loaded before the stream name is built,
            // environment "Dev", device "ABC" and customer 42 give the stream "dev_abc_42".
            string awsLogGroupname = Startup.AppOptions.LogGroupPrefix + Startup.Environment;
            var logFormatter = new MessageTemplateTextFormatter("[{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {MachineName} Pid/Tid: {ProcessNames}[{ProcessId}]/{ThreadName}[{ThreadId}] {Message}{NewLine:1}{Exception:1}", null);
            InitializeDeviceId();

            var logStreamNameProvider = new ConfigurableLogStreamNameProvider
                                        ((Startup.Environment + "_" + GetLogStreamProvider()).ToLowerInvariant(), false, false
                                        );

            // Both switches are rebuilt on each call. A logger built by an earlier call keeps its
            // old switch and no longer follows ChangeLogLevel.
            loggingLevelSwitch = GetEventLevelSwitch(Startup.AppOptions.LogLevel);
            databaseLoggingLevelSwitch = GetEventLevelSwitch(Startup.AppOptions.DatabaseLogLevel);
            // The sink takes every event the logger lets through, so the switch alone, through the
            // logger-level MinimumLevel.ControlledBy, decides what reaches CloudWatch, also after a
            // later change.
            var cloudWatchSinkOptions = GetCloudWatchOptions(logStreamNameProvider, awsLogGroupname, logFormatter, LogEventLevel.Verbose);
            // The client uses the access keys from AppOptions and is pinned to US West 2, separate
            // from the AWSRegion that ConfigureAWS applies.
            AmazonCloudWatchLogsClient awsClient = new AmazonCloudWatchLogsClient(Startup.AppOptions.AWSAccessKey, Startup.AppOptions.AWSSecretKey, RegionEndpoint.USWest2);

            string databaseFilename = StorageHelper.GetLocalLogDatabaseFilename();

            // MinimumLevel.ControlledBy ties the whole pipeline to loggingLevelSwitch. The second
            // ControlledBy after WriteTo.AmazonCloudWatch applies to the same configuration, not
            // to that sink alone, and sets the same switch again. The console sink also receives
            // the switch as its level switch, so it follows runtime changes.
            var logger = new LoggerConfiguration()
                                        .MinimumLevel.ControlledBy(loggingLevelSwitch)
                                        .Enrich.WithMachineName()
                                        .Enrich.WithProcessId()
                                        .Enrich.WithProcessName()
                                        .Enrich.WithThreadId()
                                        .Enrich.WithThreadName()
                                        .WriteTo.AmazonCloudWatch(cloudWatchSinkOptions, awsClient)
                                            .MinimumLevel.ControlledBy(loggingLevelSwitch)
                                        .WriteTo.Console(logFormatter
                                                            , loggingLevelSwitch.MinimumLevel, loggingLevelSwitch
                                                        )
                                        .CreateLogger();

            // Written at Information, so it reaches the sinks only when the switch is at
            // Information or lower.
            logger.Information("Log Database Filename: " + databaseFilename);

            return logger;
        }

        public static void ChangeLogLevel(string newLogLevel)
        {
            // Enum.TryParse is case-sensitive here, so "Debug" takes effect while "debug" only
            // produces the warning and leaves the level unchanged. Because the switch is shared
            // with the running logger, the next event already uses the new level.
            if (Enum.TryParse(newLogLevel, out LogEventLevel newerLogLevel))
            {
                if ( loggingLevelSwitch.MinimumLevel != newerLogLevel )
                {
                    loggingLevelSwitch.MinimumLevel = newerLogLevel;
                }
            }
            else
            {
                AppLogger.LogWarning<App>("The new log level [" + newLogLevel + "] is invalid.");
            }
        }

        public static void ChangeDatabaseLogLevel(string newDatabaseLogLevel)
        {
            // Same parsing rules as ChangeLogLevel, applied to the database switch.
            if (Enum.TryParse(newDatabaseLogLevel, out LogEventLevel newerLogLevel))
            {
                if (databaseLoggingLevelSwitch.MinimumLevel != newerLogLevel)
                {
                    databaseLoggingLevelSwitch.MinimumLevel = newerLogLevel;
                }
            }
            else
            {
                AppLogger.LogWarning<App>("The new database log level [" + newDatabaseLogLevel + "] is invalid.");
            }
        }

        public static void UpdateAPICallFrequencyMilliseconds(Document document)
        {
            // Reads the number under "APICallFrequencyMilliseconds" from the document, passing the
            // current BackgroundRepeatMilliseconds as the last argument. The result goes into
            // AppOptions and is persisted under "BackgroundRepeatMilliseconds", so the document
            // and Preferences use different key names.
            AppLogger.LogDebug<App>($"Updating Setting - Configuration: [{Startup.Environment}], Name: [BackgroundRepeatMilliseconds], Currently: [{Startup.AppOptions.BackgroundRepeatMilliseconds}]");

            _ = Preferences.Get("BackgroundRepeatMilliseconds", Startup.AppOptions.BackgroundRepeatMilliseconds);

            Startup.AppOptions.BackgroundRepeatMilliseconds = OverrideConfiguration.GetNumberAsync(document, "APICallFrequencyMilliseconds", Startup.AppOptions.BackgroundRepeatMilliseconds);

            Preferences.Set("BackgroundRepeatMilliseconds", Startup.AppOptions.BackgroundRepeatMilliseconds);
            AppLogger.LogDebug<App>($"Updated Setting - Configuration: [{Startup.Environment}], Name: [BackgroundRepeatMilliseconds], Now: [{Startup.AppOptions.BackgroundRepeatMilliseconds}]");
        }

        public static void UpdateOverrideSettings()
        {
            // The task is started and not awaited, so the method returns at once. StartNew with an
            // async lambda completes its outer task at the lambda's first await, so callers cannot
            // tell when the settings changed or whether the update failed.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    AppLogger.LogDebug<App>($"Updating Settings - Checking OverrideSettingsSemaphore, IsConnected");
                    // Blocks a pool thread until the single slot is free, so overlapping calls run
                    // one after another rather than interleaving their updates.
                    // System.Threading.Semaphore has no thread affinity, so the Release in the
                    // finally may run on whatever thread resumes after the await.
                    OverrideSettingsSemaphore.WaitOne();

                    // When offline, nothing is fetched and the "did not execute" line is logged;
                    // the outer finally still releases the semaphore.
                    if (ConnectivityTest.IsConnected)
                    {
                        try
                        {
                            AppLogger.LogDebug<App>("Updating All Settings");
                            // One document, keyed by the current environment, feeds all five
                            // updates below.
                            Amazon.DynamoDBv2.DocumentModel.Document d = await OverrideConfiguration.GetDocumentAsync("AppSettingsOverride", partitionKey: Startup.Environment);

                            // The log level is applied first, so the debug lines from the later
                            // updates are already filtered by the new level. The updates run in
                            // sequence; an exception in one skips the rest and leaves the earlier
                            // ones applied.
                            UpdateLogLevel(d);

                            UpdateDatabaseLogLevel(d);

                            UpdateAPIRequestsAreAllowed(d);

                            UpdateAppLoginAllowed(d);

                            UpdateAPICallFrequencyMilliseconds(d);
                            // Returning here still runs the inner and the outer finally, so the
                            // semaphore is released on this path too.
                            return;
                        }
                        finally
                        {
                            // Logged after success and after failure alike; after a failure, the
                            // exception then continues to the outer catch blocks.
                            AppLogger.LogDebug<App>("Updated All Settings");
                        }
                    }

                    AppLogger.LogDebug<App>("Override App Settings Update Did Not Execute");
                }
                catch (System.Net.Http.HttpRequestException hre)
                {
                    // Connection failures get their own CloudWatch tag and are logged at
                    // Information, below the Warning used for other exceptions.
                    AppLogger.LogInformation<App>(CloudWatchTags.GetCloudWatchException(new string[] { "APP_OVERRIDEAPPSETTINGS", "_HTTPREQUESTEXCEPTION" }) + ": There was an issue connecting via the internet to retrieve the override application settings. " + GeneralHelper.NewtonsoftJsonStringify(hre));
                }
                catch (System.Exception e)
                {
                    AppLogger.LogWarning<App>(CloudWatchTags.GetCloudWatchException(new string[] { "APP_OVERRIDEAPPSETTINGS", "_GENERALEXCEPTION" }) + ": There was an issue retrieving the override application settings. " + GeneralHelper.NewtonsoftJsonStringify(e));
                }
                finally
                {
                    // Runs on every exit path, including the early return and both catches, so a
                    // failed update does not leave the slot taken.
                    OverrideSettingsSemaphore.Release();
                }
            });
        }

        public static async Task ForceRefresh(string defaultMessage = "Click on Close to refresh the previous page")
        {
            // The message is stored before navigating. The RefreshPage route is then pushed
            // relative to the current location, without animation.
            RefreshMessage = defaultMessage;
            await GoToAsync($"/{nameof(RefreshPage)}", false);
        }

        public static Page CurrentPage
        {
            // Requires MainPage to be a Shell, which the constructor ensures by installing an
            // AppShell.
            get
            {
                Shell shell = Application.Current.MainPage as Shell;
                return shell.CurrentPage;
            }
        }

        public static bool IsTagsPageCurrent => CurrentPage is TagsPage;

        public static bool IsLicensesPageCurrent => CurrentPage is LicensesPage;

        public static void HandleTagsNoDataNavigation(bool overrideSyncLockingCheck = false, string tagsNoDataPage = "///TagsPage/TagsNoDataPage", [CallerMemberName] string callerMethodName = "")
        {
            // Nothing happens while API syncing is locked, unless overrideSyncLockingCheck is
            // true. The work is queued on the main thread, so the method returns before any
            // navigation. With a valid CurrentCustomer it reloads TagsPage through a query
            // parameter unless TagsPage is already showing. Otherwise it goes to tagsNoDataPage,
            // whose default is an absolute route.
            AppLogger.LogDebug<App>("HandleTagsNoDataNavigation - Caller: [" + callerMethodName + "]");

            if (!IsAPISyncingLocked || overrideSyncLockingCheck)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {

                        if (Models.Customer.IsValid(CurrentCustomer))
                        {
                            if (Shell.Current != null && Shell.Current.CurrentPage != null
                                    && !(Shell.Current?.CurrentPage is TagsPage)
                                )
                            {
                                await GoToAsync($"//TagsPage?Action=ReloadData", false);
                            }
                        }
                        else
                        {
                            await GoToAsync(tagsNoDataPage, false);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // The queued lambda cannot pass exceptions back to the caller, so they are
                        // logged here, with the exception serialized by GeneralHelper.
                        AppLogger.LogWarning<App>(e, "General Exception In HandleTagsNoDataNavigation - Exception: " + GeneralHelper.NewtonsoftJsonStringify(e));
                    }
                });
            }
        }

        /// <summary>
        /// Navigates back until we are looking at the TagsPage
        /// </summary>
        /// <returns></returns>
        public static async Task GoBackToTagsPage()
        {
            // The loop performs at most one navigation. It ends when TagsPage is current;
            // otherwise it issues the absolute "///TagsPage" route once and stops, so the method
            // does not confirm that TagsPage was reached.
            bool atTagsPage = false;

            // While we haven't navigated to the tags page, let's keep navigating backwards
            while (!atTagsPage)
            {
                if (Shell.Current.CurrentPage is TagsPage)
                {

                    atTagsPage = true;
                }
                else
                {
                    await GoToAsync("///TagsPage", false);
                    // Off the UI thread the navigation is only queued, and a failed one has been
                    // logged; asking again would repeat it without end.
                    break;
                }
            }
        }

        public static async Task GoToAsync(string path, bool animate = false)
        {
            // On the main thread the Shell navigation is awaited. From any other thread it is only
            // queued and this method returns first, so the "New Navigation State" line may still
            // show the old location. The outer catch covers the direct path and the logging calls.
            try
            {

                AppLogger.LogDebug<App>( $"Current Navigation State: {Shell.Current.CurrentState.Location}, New Path: {path}, Animate: {animate}");
                if (MainThread.IsMainThread)
                {
                    await Shell.Current.GoToAsync(path, animate);
                }
                else
                {
                    // The queued lambda's exceptions are not seen by the catch below, so it logs them
                    // itself.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await Shell.Current.GoToAsync(path, animate);
                        }
                        catch (System.Exception e)
                        {
                            AppLogger.LogWarning<App>(e, $"Navigation Failed: {Shell.Current.CurrentState.Location}, New Path: {path}, Animate: {animate}");
                        }
                    });
                }

                AppLogger.LogDebug<App>( $"New Navigation State: {Shell.Current.CurrentState.Location}, Animated: {animate}");
            }
            catch (System.Exception e)
            {
                AppLogger.LogWarning<App>(e, $"Navigation Failed: {Shell.Current.CurrentState.Location}, New Path: {path}, Animate: {animate}");
            }
        }

        public static async Task<bool> CanPerformAction()
        {

            // Only an offline device with API requests still allowed gets the alert and false.
            // Connected gives true, and offline with API requests disabled by the override also
            // gives true.
            if (!ConnectivityTest.IsConnected && APIRequestsAreAllowed)
            {
                await ShowAlert(AppResources.NoConnection, AppResources.ConnectionUnavailable);
                return await Task.FromResult(false);
            }

            return await Task.FromResult(true);
        }

        public static async Task ShowAlert(string title, string message)
        {
            // On the main thread, the call waits until the user dismisses the alert with the OK
            // button. From another thread the alert is only queued, and the method returns before
            // it is shown.
            if (MainThread.IsMainThread)
            {
                await Shell.Current.CurrentPage.DisplayAlert(title, message, AppResources.OK);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.CurrentPage.DisplayAlert(title, message, AppResources.OK);
                });
            }
        }
        public static async Task ShowAlertWithCancel(string title, string message)
        {
            // Same as ShowAlert, except that the only button uses the Cancel resource label.
            if (MainThread.IsMainThread)
            {
                await Shell.Current.CurrentPage.DisplayAlert(title, message, AppResources.Cancel);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.CurrentPage.DisplayAlert(title, message, AppResources.Cancel);
                });
            }
        }

        public static async Task HandleMismatchingEnvironments()
        {
            string tokenSource = await SecureSettings.GetTokenSource();

            // With no stored token source nothing happens. The comparison ignores case, so "Prod"
            // and "prod" match. A real mismatch clears the customer without a refresh, passing
            // clearLoggedInSuccessfully as true.
            if (tokenSource is object && !string.Equals(Startup.Environment, tokenSource, StringComparison.InvariantCultureIgnoreCase))
            {
                LoggingHelper.ConsoleWriteLine($"Mismatching Environments: JWT Token Source: {tokenSource}, App Environment: {Startup.Environment}");

                await AppShell.ClearCustomer(refresh: false, clearLoggedInSuccessfully: true);
            }
        }

        protected override void OnStart()
        {
            // The sqlite-net async connection pool is reset on start and on resume but not on
            // sleep. The log texts say iOS, but these overrides run on any platform.
            SQLiteAsyncConnection.ResetPool();
            GARLEREX.Library.Helpers.LoggingHelper.LogDebug<App>(AppLogger, "iOS Start");
        }

        protected override void OnSleep()
        {
            GARLEREX.Library.Helpers.LoggingHelper.LogDebug<App>(AppLogger, "iOS Sleep");
        }

        protected override void OnResume()
        {
            GARLEREX.Library.Helpers.LoggingHelper.LogDebug<App>(AppLogger, "iOS Resumed");
            SQLiteAsyncConnection.ResetPool();
        }

        //----------------------------------------------------------------------
        // Procedures
        //----------------------------------------------------------------------
        #region "Procedures"
        private static LoggingLevelSwitch GetEventLevelSwitch(string eventLevel)
        {
            // A null or unrecognised name makes TryParse leave the enum default, Verbose. So
            // "Warning" gives a Warning switch, while "warn" or "warning" lets every event
            // through.
            _ = Enum.TryParse(eventLevel, out LogEventLevel currentMinimumEventLevel);
            return new LoggingLevelSwitch(currentMinimumEventLevel);
        }

        private static void ConfigureAWS()
        {
            // These are process-wide AWS SDK settings that apply to clients created afterwards.
            // They set the region by its system name, correct request signing for device clock
            // skew, and log SDK metrics as JSON and every response to System.Diagnostics.
            AWSConfigs.AWSRegion = AWSRegion.SystemName;
            AWSConfigs.CorrectForClockSkew = true;
            Amazon.Util.LoggingConfig awsLogger = AWSConfigs.LoggingConfig;
            awsLogger.LogMetrics = true;
            awsLogger.LogResponses = ResponseLoggingOption.Always;
            awsLogger.LogMetricsFormat = Amazon.LogMetricsFormatOption.JSON;
            awsLogger.LogTo = Amazon.LoggingOptions.SystemDiagnostics;
        }

        /// <summary>
        /// Holds 0 or 1 as a long, the type Interlocked.Read supports. That call reads the 64-bit
        /// value atomically even on 32-bit devices.
        /// </summary>
        private static long _apiSyncingLocked = 0;

        private static void Accelerometer_ShakeDetected(object sender, EventArgs e)
        {
            // Raised by the shake detection started in EnableDiagnosticsShakeDetection; it asks
            // the current AppShell to restore its diagnostics menu.
            CurrentAppShell.RestoreDiagnosticsMenu();
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="logStreamNameProvider"></param>
        /// <param name="logGroupName"></param>
        /// <param name="formatter"></param>
        /// <param name="currentLogLevel"></param>
        /// <returns></returns>
        private static CloudWatchSinkOptions GetCloudWatchOptions(ConfigurableLogStreamNameProvider logStreamNameProvider, string logGroupName, MessageTemplateTextFormatter formatter, Serilog.Events.LogEventLevel currentLogLevel)
        {
            // Lowercases the group name. It also sets a batch limit of 100 events, a queue limit
            // of 10000, a 10-second period and 5 retry attempts, and lets the sink create the
            // group.
            return new CloudWatchSinkOptions
            {
                LogGroupName = logGroupName.ToLowerInvariant(),
                TextFormatter = formatter,
                MinimumLogEventLevel = currentLogLevel,
                BatchSizeLimit = 100,
                QueueSizeLimit = 10000,
                Period = TimeSpan.FromSeconds(10),
                CreateLogGroup = true,
                LogStreamNameProvider = logStreamNameProvider,
                RetryAttempts = 5
            };
        }

        private static bool _processServerRequests = true;

        private void Init()
        {
            // Do this so that we can track how long it is taking to run StartupTasks
            LoggingHelper.AddStopwatch("APP_STARTUP");

            _customerApi = Startup.Init();
            TagsPage.RegisterPostInit();

            ConfigureAWS();

            UnlockAPISyncing();

            EnableDiagnosticsShakeDetection();

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                string buildDate = VersionTrackerHelper.GetAndroidBuildDate();
                LoggingHelper.LogInformation<App>(AppLogger, "Android Build Date: " + buildDate);
            }

            _ = Task.Run(async () =>
            {
                // If app has crashed, the next line will report the error to the diagnostics service
                await CurrentAppShell.HandleAppCrash();
            });

            LoggingHelper.Stop("APP_STARTUP", "App.Init");
        }

#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously

        private void EnableDiagnosticsShakeDetection()
        {
            // Subscribes the handler, then starts the accelerometer at Game speed on the main
            // thread, queueing the start when called from another thread. The IsMonitoring check
            // avoids starting it twice, which Essentials rejects with an exception. A device
            // without the sensor lands in the FeatureNotSupportedException catch, but neither
            // catch sees exceptions thrown inside the queued lambda.
            try
            {
                Accelerometer.ShakeDetected += Accelerometer_ShakeDetected;

                var speed = SensorSpeed.Game;

                if (MainThread.IsMainThread)
                {
                    if (!Accelerometer.IsMonitoring)
                    {
                        Accelerometer.Start(speed);
                        LoggingHelper.LogDebug<App>(AppLogger, "Accelerometer Has Started.");
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!Accelerometer.IsMonitoring)
                        {
                            Accelerometer.Start(speed);
                            LoggingHelper.LogDebug<App>(AppLogger, "Accelerometer Has Started.");
                        }
                    });
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
                LoggingHelper.LogInformation<App>(AppLogger, "Accelerometer Is Not Started.");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                LoggingHelper.LogWarning<App>(AppLogger, "Accelerometer Failed To Start.", ex);
            }
        }
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously

        private static void InitializeDeviceId()
        {
            // Waits synchronously for the stored device id; SetupStandardSerilogCloudWatch calls
            // this before naming its log stream.
            UniqueDeviceId = SecureSettings.GetUniqueDeviceId().Result;
        }

        private static void LockAPI()
        {
            _ = Interlocked.Exchange(ref _apiSyncingLocked, 1);
        }

        private static void UnlockAPI()
        {
            _ = Interlocked.Exchange(ref _apiSyncingLocked, 0);
        }

        private static bool IsLockedAPI()
        {
            return Interlocked.Read(ref _apiSyncingLocked) == 1;
        }

        private static void UpdateLogLevel(Document document)
        {
            // The comparison uses the value last saved in Preferences, falling back to AppOptions,
            // not the in-memory AppOptions value. A saved "Information" and a document value of
            // Debug log a warning, persist "Debug" and move the live logger to Debug.
            // ChangeLogLevel is called even when nothing changed, and then leaves the switch
            // alone.
            string currentLogLevel = Preferences.Get("LogLevel", Startup.AppOptions.LogLevel);

            AppLogger.LogDebug<App>("Updating Setting - Configuration: [" + Startup.Environment + "], Name: [LogLevel], Currently: [" + currentLogLevel + "]");

            Startup.AppOptions.LogLevel = OverrideConfiguration.GetStringAsync(document, "LogLevel", Startup.AppOptions.LogLevel);
            Preferences.Set("LogLevel", Startup.AppOptions.LogLevel);

            if ( currentLogLevel.CompareTo(Startup.AppOptions.LogLevel) != 0)
            {
                AppLogger.LogWarning<App>("Updated Setting - Configuration: [" + Startup.Environment + "], Name: [LogLevel], Now: [" + Startup.AppOptions.LogLevel + "]");
            }

            ChangeLogLevel(Startup.AppOptions.LogLevel);

            AppLogger.LogDebug<App>("Updated Setting - Configuration: [" + Startup.Environment + "], Name: [LogLevel], Now: [" + Startup.AppOptions.LogLevel + "]");
        }

        private static void UpdateDatabaseLogLevel(Document document)
        {
            // Mirrors UpdateLogLevel, using the "DatabaseLogLevel" key in both the document and
            // Preferences, and ends with ChangeDatabaseLogLevel.
            string currentLogLevel = Preferences.Get("DatabaseLogLevel", Startup.AppOptions.DatabaseLogLevel);

            AppLogger.LogDebug<App>("Updating Setting - Configuration: [" + Startup.Environment + "], Name: [DatabaseLogLevel], Currently: [" + currentLogLevel + "]");

            Startup.AppOptions.DatabaseLogLevel = OverrideConfiguration.GetStringAsync(document, "DatabaseLogLevel", Startup.AppOptions.DatabaseLogLevel);
            Preferences.Set("DatabaseLogLevel", Startup.AppOptions.DatabaseLogLevel);

            if ( currentLogLevel.CompareTo(Startup.AppOptions.DatabaseLogLevel) != 0)
            {
                AppLogger.LogWarning<App>("Updated Setting - Configuration: [" + Startup.Environment + "], Name: [DatabaseLogLevel], Now: [" + Startup.AppOptions.DatabaseLogLevel + "]");
            }
            ChangeDatabaseLogLevel(Startup.AppOptions.DatabaseLogLevel);
            AppLogger.LogDebug<App>("Updated Setting - Configuration: [" + Startup.Environment + "], Name: [DatabaseLogLevel], Now: [" + Startup.AppOptions.DatabaseLogLevel + "]");
        }

        private static void UpdateAPIRequestsAreAllowed(Document document)
        {
            // The first debug line shows the in-memory flag, which is then replaced by the saved
            // preference (default true). The document key is "APIAccessAllowed" but the
            // Preferences key is "APIRequestsAreAllowed". A warning is logged only when the two
            // values differ, and the document value then becomes both the field and the saved
            // preference.
            AppLogger.LogDebug<App>($"Updating Setting - Configuration: [{Startup.Environment}], Name: [APIRequestsAreAllowed], Currently: [{APIRequestsAreAllowed}]");

            APIRequestsAreAllowed = Preferences.Get("APIRequestsAreAllowed", true);

            bool currentSetting = OverrideConfiguration.GetBoolAsync(document, "APIAccessAllowed", true);

            if (currentSetting != APIRequestsAreAllowed)
            {
                AppLogger.LogWarning<App>($"Updated Setting - Configuration: [{Startup.Environment}], Name: [APIRequestsAreAllowed], Now: [{currentSetting}]");
            }

            APIRequestsAreAllowed = currentSetting;
            Preferences.Set("APIRequestsAreAllowed", APIRequestsAreAllowed);
        }

        private static void UpdateAppLoginAllowed (Document document)
        {
            // Follows the same pattern as UpdateAPIRequestsAreAllowed, with "AppLoginAllowed" as
            // both the document and the Preferences key, and logs the final value at debug.
            AppLogger.LogDebug<App>($"Updating Setting - Configuration: [{Startup.Environment}], Name: [AppLoginAllowed], Currently: [{AppLoginAllowed}]");

            AppLoginAllowed = Preferences.Get("AppLoginAllowed", true);

            bool currentSetting = OverrideConfiguration.GetBoolAsync(document, "AppLoginAllowed", true);

            if (AppLoginAllowed != currentSetting)
            {
                AppLogger.LogWarning<App>($"Updated Setting - Configuration: [{Startup.Environment}], Name: [AppLoginAllowed], Now: [{currentSetting}]");
            }

            AppLoginAllowed = currentSetting;
            Preferences.Set("AppLoginAllowed", AppLoginAllowed);
            AppLogger.LogDebug<App>($"Updated Setting - Configuration: [{Startup.Environment}], Name: [AppLoginAllowed], Now: [{AppLoginAllowed}]");
        }
        #endregion "Procedures"



        private void SetMessageText(string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
            });
        }

        /// <summary>
        /// A plain static field with no locking. CanPerformAction reads it, and
        /// UpdateAPIRequestsAreAllowed replaces it.
        /// </summary>
        public static bool APIRequestsAreAllowed = true;

        /// <summary>
        /// Replaced from the override document by UpdateAppLoginAllowed; starts true.
        /// </summary>
        public static bool AppLoginAllowed = true;

        public static bool ConnectedToCustomerAccount { get; set; } = false;

        public static bool LicenseResetRequired { get; set; } = false;

        /// <summary>
        /// Overwritten by ForceRefresh before it navigates; the starting text matches that method's
        /// default argument.
        /// </summary>
        public static string RefreshMessage = "Click on Close to refresh the previous page";

        public static bool LoggedInSuccessfully { get; set; } = false;



        /// <summary>
        /// Builds the dependent card behind the CustomerIdentificationDependentTemplate: a styled
        /// Frame holding a vertical stack of name, address and customer id, plus a nested stack of
        /// hunt description, permit number and units. Styles are fetched by key from the
        /// application resources, so each key has to exist there.
        /// </summary>
        private sealed class CardTemplateFactory
        {
            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationDependentCardFrame"],
                };

                var content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                // Setting the stack's BindingContext to the templated parent lets nameLabel's
                // sourceless binding resolve FullName on the control using the template. The other
                // labels name that source explicitly, so both routes reach the same object.
                content.SetBinding(BindableObject.BindingContextProperty,
                    new Binding(".", source: RelativeBindingSource.TemplatedParent));

                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    FontAttributes = FontAttributes.Bold,
                };
                // FullName is formatted through the DependentLabel resource, used as a composite
                // format string.
                nameLabel.SetBinding(Label.TextProperty,
                    new Binding("FullName", stringFormat: AppResources.DependentLabel));
                content.Children.Add(nameLabel);

                var addressLabel = new Label
                {
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                addressLabel.SetBinding(Label.TextProperty,
                    new Binding("FullAddress", source: RelativeBindingSource.TemplatedParent));
                content.Children.Add(addressLabel);

                var customerIdLabel = new Label
                {
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                customerIdLabel.SetBinding(Label.TextProperty,
                    new Binding("CustomerIdFormatted", source: RelativeBindingSource.TemplatedParent));
                content.Children.Add(customerIdLabel);

                var huntLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                };

                var huntDescriptionLabel = new Label
                {
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                huntDescriptionLabel.SetBinding(Label.TextProperty,
                    new Binding("HuntDescription", BindingMode.TwoWay, source: RelativeBindingSource.TemplatedParent));
                huntLayout.Children.Add(huntDescriptionLabel);

                var permitNumberLabel = new Label
                {
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                permitNumberLabel.SetBinding(Label.TextProperty,
                    new Binding("PermitNumber", BindingMode.TwoWay, source: RelativeBindingSource.TemplatedParent));
                huntLayout.Children.Add(permitNumberLabel);

                var unitsLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                unitsLabel.SetBinding(Label.TextProperty,
                    new Binding("GMUS", BindingMode.TwoWay, source: RelativeBindingSource.TemplatedParent));
                // The units label is shown only while the templated parent's IsDrawHunt is true.
                unitsLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsDrawHunt", source: RelativeBindingSource.TemplatedParent));
                unitsLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationDependentLabel"];
                huntLayout.Children.Add(unitsLabel);

                content.Children.Add(huntLayout);
                frame.Content = content;

                return frame;
            }
        }

        /// <summary>
        /// Card layout for a customer identification, bound to its full name, full address and customer id.
        /// </summary>
        private sealed class CustomerCardTemplate : DataTemplate
        {
            /// <summary>
            /// The DataTemplate's content comes from CreateContent. The App constructor's
            /// ControlTemplate calls LoadDataTemplate instead, and that method builds a different
            /// layout.
            /// </summary>
            public CustomerCardTemplate() : base(CreateContent)
            {
            }

            /// <summary>
            /// Builds a ViewCell of three stacked labels. Their plain bindings resolve against the
            /// cell's inherited BindingContext, unlike LoadDataTemplate, which binds to the
            /// templated parent.
            /// </summary>
            private static object CreateContent()
            {
                var fullNameLabel = new Label();
                fullNameLabel.SetBinding(Label.TextProperty, nameof(CustomerIdentificationViewModel.FullName));

                var fullAddressLabel = new Label();
                fullAddressLabel.SetBinding(Label.TextProperty, nameof(CustomerIdentificationViewModel.FullAddress));

                var customerIdLabel = new Label();
                customerIdLabel.SetBinding(Label.TextProperty, nameof(CustomerIdentificationViewModel.CustomerId));

                var card = new StackLayout();
                card.Children.Add(fullNameLabel);
                card.Children.Add(fullAddressLabel);
                card.Children.Add(customerIdLabel);

                return new ViewCell { View = card };
            }

            internal object LoadDataTemplate()
            {
                // Builds the parent card: a padded, styled Frame with a horizontal row of name,
                // address and customer id, plus a nested horizontal row of hunt description,
                // permit number and units. Every label truncates at the tail, and TemplateBinding
                // reads each value from the control the template is applied to.
                var frame = new Frame
                {
                    Style = FindStyle("CustomerIdentificationParentCardFrame"),
                    Padding = new Thickness(5.0, 5.0, 5.0, 5.0)
                };

                var cardLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                var fullNameLabel = new Label
                {
                    StyleId = "FullName",
                    Style = FindStyle("CustomerIdentificationParentLabel"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold
                };
                fullNameLabel.SetBinding(Label.TextProperty, new TemplateBinding(nameof(CustomerIdentificationViewModel.FullName), stringFormat: AppResources.ParentLabel));

                // A fresh name scope on the frame registers the name label as "FullName", so a
                // lookup by that name starting from the frame finds it.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(frame, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("FullName", fullNameLabel);

                cardLayout.Children.Add(fullNameLabel);

                var addressLabel = new Label
                {
                    Style = FindStyle("CustomerIdentificationParentLabel"),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                addressLabel.SetBinding(Label.TextProperty, new TemplateBinding(nameof(CustomerIdentificationViewModel.FullAddress)));
                cardLayout.Children.Add(addressLabel);

                var customerIdLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The id is formatted through the CustomerLabel resource, used as a composite
                // format string.
                customerIdLabel.SetBinding(Label.TextProperty, new TemplateBinding(nameof(CustomerIdentificationViewModel.CustomerId), stringFormat: AppResources.CustomerLabel));
                customerIdLabel.Style = FindStyle("CustomerIdentificationParentLabel");
                cardLayout.Children.Add(customerIdLabel);

                var huntLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var huntDescriptionLabel = new Label();
                huntDescriptionLabel.SetBinding(Label.TextProperty, new TemplateBinding("HuntDescription", BindingMode.OneWay));
                huntDescriptionLabel.Style = FindStyle("CustomerIdentificationParentLabel");
                huntDescriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
                huntLayout.Children.Add(huntDescriptionLabel);

                var permitNumberLabel = new Label();
                permitNumberLabel.SetBinding(Label.TextProperty, new TemplateBinding("PermitNumber", BindingMode.OneWay));
                permitNumberLabel.Style = FindStyle("CustomerIdentificationParentLabel");
                permitNumberLabel.LineBreakMode = LineBreakMode.TailTruncation;
                huntLayout.Children.Add(permitNumberLabel);

                var unitsLabel = new Label();
                unitsLabel.SetBinding(Label.TextProperty, new TemplateBinding("GMUS", BindingMode.OneWay));
                // Shown only while the templated parent's IsDrawHunt is true.
                unitsLabel.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("IsDrawHunt"));
                unitsLabel.LineBreakMode = LineBreakMode.TailTruncation;
                unitsLabel.Style = FindStyle("CustomerIdentificationParentLabel");
                huntLayout.Children.Add(unitsLabel);

                cardLayout.Children.Add(huntLayout);
                frame.Content = cardLayout;
                return frame;
            }

            private static Xamarin.Forms.Style FindStyle(string key)
            {
                // Uses the application dictionary's indexer directly, so a missing key throws
                // instead of returning null, and a resource of another type fails the cast.
                return (Xamarin.Forms.Style)global::Xamarin.Forms.Application.Current.Resources[key];
            }
        }

        private sealed class TemplateBuilder
        {
            #region Internal Methods

            /// <summary>
            /// Builds a vertical dependent card with the same styles as CardTemplateFactory, but
            /// nothing sets the content's BindingContext. Name, address and customer id bind to the
            /// inherited BindingContext, while the hunt labels use TemplateBinding to the templated
            /// parent.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ResourceDictionary resources = Application.Current.Resources;

                Frame frame = new Frame
                {
                    Style = (Xamarin.Forms.Style)resources["CustomerIdentificationDependentCardFrame"],
                    Padding = new Thickness(5, 5, 5, 5)
                };
                StackLayout content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                Label fullName = new Label
                {
                    Style = (Xamarin.Forms.Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold
                };
                fullName.SetBinding(Label.TextProperty, new Binding("FullName", stringFormat: AppResources.DependentLabel));
                Label fullAddress = new Label
                {
                    Style = (Xamarin.Forms.Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                fullAddress.SetBinding(Label.TextProperty, "FullAddress");
                Label customerId = new Label
                {
                    Style = (Xamarin.Forms.Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                // Formats CustomerId through the CustomerLabel resource, whereas
                // CardTemplateFactory shows CustomerIdFormatted unformatted.
                customerId.SetBinding(Label.TextProperty, new Binding("CustomerId", stringFormat: AppResources.CustomerLabel));

                customerId.LineBreakMode = LineBreakMode.WordWrap;

                content.Children.Add(fullName);
                content.Children.Add(fullAddress);
                content.Children.Add(customerId);

                StackLayout huntLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical
                };

                Label description = new Label
                {
                    Style = (Xamarin.Forms.Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                description.SetBinding(Label.TextProperty, new TemplateBinding("HuntDescription", BindingMode.TwoWay));
                huntLayout.Children.Add(description);

                Label hunt = new Label
                {
                    Style = (Xamarin.Forms.Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                hunt.SetBinding(Label.TextProperty, new TemplateBinding("PermitNumber", BindingMode.TwoWay));
                huntLayout.Children.Add(hunt);

                Label gmus = new Label
                {
                    Style = (Xamarin.Forms.Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                gmus.SetBinding(Label.TextProperty, new TemplateBinding("GMUS", BindingMode.TwoWay));
                gmus.LineBreakMode = LineBreakMode.WordWrap;

                gmus.SetBinding(Label.IsVisibleProperty, new TemplateBinding("IsDrawHunt"));

                huntLayout.Children.Add(gmus);

                content.Children.Add(huntLayout);

                frame.Content = content;

                return frame;
            }

            #endregion

            /// <summary>
            /// Returns the name with true for a view model, and default, meaning (null, false),
            /// when the view model is null. The flag tells a missing view model apart from a null
            /// name.
            /// </summary>
            private static (string, bool) SelectFullName(CustomerIdentificationViewModel viewModel)
            {
                if (viewModel != null)
                {
                    return (viewModel.FullName, true);
                }

                return default;
            }

            /// <summary>
            /// Returns the view model unchanged as object; the address and id variants below do the
            /// same.
            /// </summary>
            private static object ToObjectForName(CustomerIdentificationViewModel viewModel) => viewModel;

            /// <summary>
            /// Same shape as SelectFullName, applied to the address; a null view model gives (null,
            /// false).
            /// </summary>
            private static (string, bool) SelectFullAddress(CustomerIdentificationViewModel viewModel)
            {
                if (viewModel != null)
                {
                    return (viewModel.FullAddress, true);
                }

                return default;
            }

            private static object ToObjectForAddress(CustomerIdentificationViewModel viewModel) => viewModel;

            /// <summary>
            /// Same shape for the id, where the default is (0, false), so the flag separates a
            /// missing view model from an id of 0.
            /// </summary>
            private static (int, bool) SelectCustomerId(CustomerIdentificationViewModel viewModel)
            {
                if (viewModel != null)
                {
                    return (viewModel.CustomerId, true);
                }

                return default;
            }

            private static object ToObjectForId(CustomerIdentificationViewModel viewModel) => viewModel;
        }
    }

}
