/*
 * Settings bag for the app: service URLs and paths, page and help-file locations, logging, HTTP
 * retry and timeout limits, demo credentials and background timer intervals. Properties without an
 * initializer stay null, false or zero until set, and the others start with the defaults written
 * beside them.
 */
namespace GARLEREX.HuntTag.Configuration
{
    public class AppOptions
    {
        /// <summary>
        /// Read once per instance when HttpClientTimeoutSeconds is initialized, so a later change
        /// to this static field affects only options objects created afterwards.
        /// </summary>
        public static int DEFAULT_TIMEOUT = 10;

        public string AppId { get; set; }

        public string BaseServiceUrl { get; set; }

        public string CustomerApiPath { get; set; }

        public string CustomerApiPostPath { get; set; }

        public string GARLEREXHomePage { get; set; }

        public string ThresholdClosuresPage { get; set; }

        public string TransferTagPage { get; set; }

        public string LicensePurchasePage { get; set; }

        public string PortalLoginPage { get; set; }

        public string AppHelpRemoteFile { get; set; }

        public string TaggingInstructionsHelpRemoteFile { get; set; }

        public string GeneralHelpRemoteFile { get; set; }

        public bool TimeMethods { get; set; }

        public int TagValidForDaysAfterHuntEnds { get; set; }

        public int HttpClientRetries { get; set; } = 3;

        public int HttpClientTimeoutSeconds { get; set; } = DEFAULT_TIMEOUT;

        public bool AllowCustomerIdBypass { get; set; }

        public string DatabaseRoot { get; set; } = "Customer";

        public string AWSAccessKey { get; set; }

        public string AWSSecretKey { get; set; }

        public string LogFileName { get; set; } = "HuntTag.txt";

        public string LogLevel { get; set; }

        public string DatabaseLogLevel { get; set; }

        public string LogGroupPrefix { get; set; }

        /// <summary>
        /// 10000 ms gives a 10 second wait before the first background run, and the repeat of
        /// 600000 ms below is 10 minutes.
        /// </summary>
        public int InitialBackgroundStartupDelayMilliseconds { get; set; } = 10000;

        public int BackgroundRepeatMilliseconds { get; set; } = 600000;

        /// <summary>
        /// Unlike the millisecond timers around it, this value is in seconds.
        /// </summary>
        public int iOSBackgroundFetchIntervalSeconds { get; set; } = 60;

        public string DemoCustomerUsername { get; set; } = string.Empty;

        public string DemoUser { get; set; } = string.Empty;

        public string DemoPassword { get; set; } = string.Empty;

        public string DeveloperCommunicationEmail { get; set; } = string.Empty;

        /// <summary>
        /// Same pattern as the background timers: a 10 second first delay, then a check every 10
        /// minutes.
        /// </summary>
        public int InitialOverrideSettingsDelayMilliseconds { get; set; } = 10000;

        public int OverrideSettingsCheckRepeatMilliseconds { get; set; } = 600000;
    }
}
