/*
 * Holds the fixed strings the app uses as lookup keys and labels: resource dictionary keys,
 * command parameters for loading the home page, debug menu entries, settings and configuration
 * section names, storage object names, culture codes and known database error texts. Nearly all
 * members are compile-time constants that are copied into callers. The non-constant members are
 * static fields that are evaluated once, plus one computed property. The two radio values are read
 * from the application's resource dictionary rather than written here. The lower-cased call names
 * are built from the nested enum.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.Helpers
{
    public static class MagicValues
    {
        //radio button binded values stored in resource dictionary
        internal const string RADIO_VALUE_KEY_ONE = "RadioButtonOne";
        internal const string RADIO_VALUE_KEY_TWO = "RadioButtonTwo";
        //action commandparameter string values to determine how too load the Home Page
        public const string LoadDataFromDatabase = "LoadDataFromDatabase";
        public const string NewDataInDatabase = "NewDataInDatabase";
        //home page variables to determine what sections to show the user
        internal const string ValidateQuestionnaire = "ValidateQuestionnaire";
        internal const string ValidateTransportation = "ValidateTransportation";
        internal const string EnableTagsTopLevelView = "EnableTagsTopLevelView";
        internal const string EnableLicensesTopLevelView = "EnableLicensesTopLevelView";
        //development help menu
        internal const string ChangeCurrentDateAction = "Set Fake Current Date";
        internal const string ClearCurrentDateAction = "Clear Fake Date";
        internal const string ClearCustomerAction = "Clear Customer";
        internal const string ToggleSecondHuntAction = "Toggle Second Hunt";
        internal const string ToggleDisableGetCustomerDataAction = "Toggle Get Data";
        internal const string ShowCustomerAccessTokenAction = "Show Device and Customer Access Token";
        internal const string AboutAction = "About";
        internal const string AppInfoAction = "App Info";
        internal const string ResetDatabaseAction = "Reset Database";
        internal const string RecreateAction = "Recreate";
        internal const string ZipEmailAction = "Email Database/Log File";
        internal const string DeleteTagsAction = "Delete Tags";
        internal const string DeleteLicensesAction = "Delete Licenses";
        //seconardy toolbar items resource string
        internal const string CustomerOptions = "Customer Options";
        //resource dictionary style names
        internal const string PrimaryTextColorOnLight = "PrimaryTextColorOnLight";
        internal const string PrimaryTextColorOnDark = "PrimaryTextColorOnDark";
        internal const string CustomerIdentificationFrameStyle = "CustomerIdentificationFrameStyle";
        //Localization culture settings
        internal const string LANGUAGE_EN_US = "en-US";
        internal const string LANGUAGE_ES = "es";
        //Appsettings override key
        internal const string AppSettingsOverride = "AppSettingsOverride";
        internal const string APIAccessAllowed = "APIAccessAllowed";
        internal const string AppLoginAllowed = "AppLoginAllowed";
        internal const string APICallFrequencyMilliseconds = "APICallFrequencyMilliseconds";
        internal const string LogLevel = "LogLevel";
        internal const string DatabaseLogLevel = "DatabaseLogLevel";
        public const string UpdateSettingsBackgroundName = "UpdateSettingsBackgroundName";
        public const string APIDataSyncBackgroundName = "APIDataSyncBackgroundName";
        //Configuration File Keys
        internal const string AWS = "AWS";
        internal const string Cognito = "Cognito";
        internal const string App = "App";
        internal const string AppCenter = "AppCenter";
        internal const string SendGrid = "SendGrid";
        internal const string JWKS = "JWKS";
        internal const string TokenAuthenticationOptions = "TokenAuthenticationOptions";

        public const string CustomerServiceHttpClientName = "CustomerServiceHttpClientName";
        //S3 Bucket
        internal const string S3GARLEREXHuntTagPublicBucket = "garlerex-etag-public";
        internal const string S3GeneralHelpPDF = "Arizona-E-Tag-General-Instructions.pdf";
        internal const string S3TaggingInstructionsHelpPDF = "Arizona-E-Tag-Tagging-Instructions.pdf";
        internal const string S3AppHelpPDF = "Arizona-E-Tag-App-Use.pdf";
        //Known Molecluar Exceptions
        internal const string CannotCreateCommandsExceptionMessage = "cannot create commands from unopened database";
        internal const string BadParameterOrOtherAPIMisuse = "bad parameter or other API misuse";
        //version tracker identifier
        internal static string AppName = "Wildlife E-Tag";
        /// <summary>
        /// Static initializers run before the first use of any non-constant member, so
        /// Application.Current and both resource keys must already exist by then. If either key is
        /// missing, the indexer fails and the type cannot initialise.
        /// </summary>
        internal static string RADIO_VALUE_ONE = Application.Current.Resources[MagicValues.RADIO_VALUE_KEY_ONE].ToString();
        internal static string RADIO_VALUE_TWO = Application.Current.Resources[MagicValues.RADIO_VALUE_KEY_TWO].ToString();
        //Device identifier concatination, used for logging to sqlite
        internal static string UniqueDeviceInfo => $"{DeviceInfo.DeviceType}-{DeviceInfo.Platform}";
        //Serialize helper methods
        internal static string CONNECTCUSTOMER = $"{nameof(MessageLabels.CONNECTCUSTOMER)}".ToLowerInvariant();
        internal static string CUSTOMERDATA = $"{nameof(MessageLabels.CUSTOMERDATA)}".ToLowerInvariant();
        internal static string SAVETAGQUESTIONNAIRE = $"{nameof(MessageLabels.SAVETAGQUESTIONNAIRE)}".ToLowerInvariant();
        //Names of the backend calls, lower-cased into the values above
        internal enum MessageLabels
        {
            CONNECTCUSTOMER,
            CUSTOMERDATA,
            SAVETAGQUESTIONNAIRE
        }
        //Android Device Service executable Package Name
        public const string AndroidPackageName = "gov.garlerex.hunttag";
    }
}
