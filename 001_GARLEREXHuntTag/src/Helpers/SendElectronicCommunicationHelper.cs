/*
 * Builds and sends support emails through App.ElectronicCommunication.SendTextEmail: database
 * dumps, crash reports, exception reports and short information messages. The database and crash
 * paths both go through SendZippedDatabaseEmailAsync, which gathers the customer id, device id and
 * token source, then zips the data and log folders via GetDatabaseAttachments. The exception path
 * builds its own subject and body and mails the same zips to each developer address. The two
 * zip-based senders clear the exported temp files before they return. Failures are logged rather
 * than rethrown, so callers never see an exception from the email work.
 */
using GARLEREX.HuntTag.Resources;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using GARLEREX.Library.Helpers;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Serilog;
using System.Collections.Generic;
using GARLEREX.HuntTag.Settings;
using Newtonsoft.Json;

namespace GARLEREX.HuntTag.Helpers
{
    public class SendElectronicCommunicationHelper
    {
        #region Private Methods

        /// <summary>
        /// Sends only to the one address given. The subject passed in is a prefix: the app name,
        /// token source, customer id and device id are appended to it.
        /// </summary>
        private static async Task SendZippedDatabaseEmailAsync(string emailAddress, string subject = "", string additionalBody = "")
        {
            try
            {
                // Starts as failed with no status, so a missing result is treated as a failure.
                var sendResult = (success: false, httpStatus: null as HttpStatusCode?);

                // Set default items
                var customerId = await SecureSettings.GetCustomerId();
                
                // An empty or null id is replaced with fixed text, so the subject and sender name
                // always show something.
                customerId = !string.IsNullOrEmpty(customerId) ? customerId : "CUSTOMER NOT LINKED TO PORTAL ACCOUNT";
                var deviceId = App.UniqueDeviceId;
                var tokenSource = await SecureSettings.GetTokenSource();
                // Example subject: a prefix "Sending Source: Menu" with no token source and no
                // linked customer becomes "Sending Source: Menu-Wildlife E-Tag - SOURCE UNKNOWN :
                // CustomerId - CUSTOMER NOT LINKED TO PORTAL ACCOUNT : DeviceId - " followed by
                // the device id.
                tokenSource = tokenSource ?? "SOURCE UNKNOWN";
                // Read only so the failure alert can show the user the folder holding the
                // database.
                var databaseFolderPath = StorageHelper.GetLocalDatabasePath();

                // Get list of attachments
                var attachments = GetDatabaseAttachments();

                // Get body of the email
                var body = "Attached is a zip file containing the E-Tag and Log Sqlite Databases From DeviceId - " + deviceId +
                           GeneralHelper.FormatWithNewLineTabs(2, 0) + additionalBody;
                // Only whether the token is null is reported in the body. The token itself is not
                // included.
                var customerJwt = await SecureSettings.GetAPIJWT();
                // Whether a customer token is set, and the version details, are appended after the
                // caller's extra text.
                body += GetBody(customerJwt, VersionTrackerHelper.AppInformation());
                // Get Subject Line
                subject += "-" + MagicValues.AppName + " - " + tokenSource + " : CustomerId - " + customerId + " : DeviceId - " + deviceId;
                // Send Email
                sendResult = await App.ElectronicCommunication.SendTextEmail(Startup.SendGridOptions.SandboxMode, Startup.SendGridOptions.FromEmail, $"CustomerId: {customerId}, Device - {deviceId}", emailAddress, "Hunt Tag Support", subject, body, attachments);

                // Remove Temp Files
                ExportUtilities.ClearTempFiles();

                // The temp files are already cleared before either alert is shown. The success
                // alert fills a fixed organisation name into the resource message.
                if (sendResult.success)
                {
                    var organizationName = "the State Wildlife Agency";
                    await App.ShowAlert(AppResources.FilesZippedTitle, string.Format(AppResources.FilesZippedMessage, organizationName));
                }
                else
                {
                    if (!sendResult.success)
                    {
                        App.AppLogger.LogError<SendElectronicCommunicationHelper>("{Method} - Error Sending Email. HttpStatusCode Was: {HttpStatusCode}", nameof(SendZippedDatabaseEmailAsync), sendResult.httpStatus);
                    }
                    await App.ShowAlert(AppResources.FailedToZipTitle, string.Format(AppResources.FailedToZipMessage, databaseFolderPath));
                }
            }
            catch (Exception ex)
            {
                // Any exception, from settings reads, zipping or sending, is logged. Temp files
                // are still cleared, but no alert is shown in this path.
                App.AppLogger.LogError<SendElectronicCommunicationHelper>(ex, "Failed zipping up database and logs and emailing them");
                ExportUtilities.ClearTempFiles();
            }
        }

        /// <summary>
        /// Zips the data folder and the log folder separately. Only exports that report success are
        /// added, so the list can hold zero, one or two paths.
        /// </summary>
        private static List<string> GetDatabaseAttachments()
        {
            var attachments = new List<string>();
            (bool success, string filePath) exportedDatabaseInformation = (false, string.Empty);
            (bool success, string filePath) exportedLogInformation = (false, string.Empty);

            // Get Database Folder Path
            var databaseFolderPath = StorageHelper.GetLocalDatabasePath();
            var logDatabaseFolderPath = StorageHelper.GetLocalLogDatabasePath();

            // Export Folders
            exportedDatabaseInformation = ExportUtilities.CompressAndExportFolder("HuntTagDatabase", databaseFolderPath);
            if (exportedDatabaseInformation.success)
            {
                attachments.Add(exportedDatabaseInformation.filePath);
            }

            // The log export is tried even if the data export failed.
            exportedLogInformation = ExportUtilities.CompressAndExportFolder("HuntTagLogDatabase", logDatabaseFolderPath);
            if (exportedLogInformation.success)
            {
                attachments.Add(exportedLogInformation.filePath);
            }

            return attachments;
        }

        #endregion

        #region Public Methods

        public static async Task SendDatabaseEmailAsync(Page page, string sendingSource)
        {

            // A null setting becomes an empty string. An empty address means no email is sent and
            // nothing is reported.
            var emailToAddress = string.IsNullOrEmpty(Startup.SendGridOptions.ToEmail) ? string.Empty : Startup.SendGridOptions.ToEmail;
            if (!string.IsNullOrEmpty(emailToAddress))
            {
                await SendZippedDatabaseEmailAsync(emailToAddress, $"Sending Source: {sendingSource}");
            }
        }

        /// <summary>
        /// Sends nothing when no support address is configured. Otherwise the crash details become
        /// the extra body text, and "APP CRASH - " becomes the subject prefix.
        /// </summary>
        public static async Task SendCrashEmailAsync(ErrorReport errorReport)
        {
            if (!string.IsNullOrEmpty(Startup.SendGridOptions.ToEmail))
            {
                // Get any additional information about the attachment
                var additionalInformation = GetErrorReportInformation(errorReport);

                // Generate Zip file and send email
                await SendZippedDatabaseEmailAsync(Startup.SendGridOptions.ToEmail, $"APP CRASH - ", additionalInformation);
            }
        }

        public static async Task SendExceptionEmailAsync(Exception ex, string message)
        {
            // The recipient list comes from splitting the developer email setting on ';'. For
            // example, "first; second" yields two sends, each trimmed of spaces. A null setting
            // makes Split throw, and the catch logs it. The finally block clears the temp files on
            // every path.
            try
            {
                // Get list of emails to send the messages to
                var emailRecipients = Startup.AppOptions.DeveloperCommunicationEmail.Split(new Char[] { ';' });
                var sendResult = (success: false, httpStatus: null as HttpStatusCode?);

                // Set default items
                var customerId = await SecureSettings.GetCustomerId();
                customerId = !string.IsNullOrEmpty(customerId) ? customerId : "CUSTOMER NOT LINKED TO PORTAL ACCOUNT";

                var deviceId = App.UniqueDeviceId;

                var customerJwt = await SecureSettings.GetAPIJWT();
                // Version details and whether a token is set are appended to the caller's message
                // before the body is built.
                message += GetBody(customerJwt, VersionTrackerHelper.AppInformation());

                var tokenSource = await SecureSettings.GetTokenSource();
                tokenSource = tokenSource ?? "SOURCE UNKNOWN";
                // Example: "Source: SOURCE UNKNOWN - Wildlife E-Tag - Exception Triggered From
                // DeviceId - " followed by the device id.
                var subject = GetSubjectLine(deviceId, tokenSource);

                // Get list of attachments
                var attachments = GetDatabaseAttachments();

                // Send to each person
                foreach (var recipient in emailRecipients)
                {
                    // Send Email
                    sendResult = await App.ElectronicCommunication.SendTextEmail(
                        Startup.SendGridOptions.SandboxMode,
                        Startup.SendGridOptions.FromEmail,
                        $"CustomerId: {customerId}, Device - {deviceId}",
                        recipient.Trim(),
                        "Wildlife E-Tag Support",
                        subject,
                        $"CustomerId - {customerId}{Environment.NewLine}DeviceId - {deviceId}{Environment.NewLine}{Environment.NewLine}Exception - {GeneralHelper.NewtonsoftJsonStringify(ex, Formatting.None, null)}{Environment.NewLine}{Environment.NewLine}{message}",
                        attachments);

                    // A failed send is logged and the loop moves on to the next recipient. The
                    // same zip attachments, built once above, go to everyone.
                    if (!sendResult.success)
                    {
                        App.AppLogger.LogError<SendElectronicCommunicationHelper>("{Method} - Error Sending Email. HttpStatusCode Was: {HttpStatusCode}", nameof(SendExceptionEmailAsync), sendResult.httpStatus);
                    }
                }
            }
            catch (Exception ex2)
            {
                // The failing exception is serialized to JSON in the message, in addition to being
                // passed to the logger.
                App.AppLogger.LogError<SendElectronicCommunicationHelper>(ex2, $"Failed sending exception email. Exception: {GeneralHelper.NewtonsoftJsonStringify(ex2, Formatting.None, null)}");
            }
            finally
            {
                // Remove Temp Files
                ExportUtilities.ClearTempFiles();
            }
        }

        /// <summary>
        /// This is a basic text based email meant to inform an email recipient with some hardcoded message text
        /// </summary>
        /// <param name="message"></param>
        /// <param name="recipient"></param>
        /// <returns></returns>
        public static async Task SendInformationEmailAsync(string message, string recipient)
        {
            try
            {
                var sendResult = (success: false, httpStatus: null as HttpStatusCode?);

                // Set default items
                var customerId = await SecureSettings.GetCustomerId();
                // Uses the same fallback text as the other senders when no customer id is stored.
                customerId = !string.IsNullOrEmpty(customerId) ? customerId : "CUSTOMER NOT LINKED TO PORTAL ACCOUNT";
                var deviceId = App.UniqueDeviceId;

                // Send Email
                sendResult = await App.ElectronicCommunication.SendTextEmail(
                    Startup.SendGridOptions.SandboxMode,
                    Startup.SendGridOptions.FromEmail,
                    $"CustomerId: {customerId}, Device - {deviceId}",
                    recipient ?? "",
                    recipient ?? "",
                    $"{MagicValues.AppName} - Tag Information From DeviceId - {deviceId}",
                    $"CustomerId - {customerId}{Environment.NewLine}DeviceId - {deviceId}{Environment.NewLine}{Environment.NewLine}Information{Environment.NewLine}{message}",
                    new List<string>());

                // Nothing is attached and no temp files are created, so no cleanup is needed. A
                // null recipient is sent as an empty string for both the address and the display
                // name.
                if (!sendResult.success)
                {
                    App.AppLogger.LogError<SendElectronicCommunicationHelper>("{Method} - Error Sending informaion Email. HttpStatusCode Was: {HttpStatusCode}", nameof(SendInformationEmailAsync), sendResult.httpStatus);
                }

            }
            catch (Exception ex2)
            {
                App.AppLogger.LogError<SendElectronicCommunicationHelper>(ex2, $"Failed sending information email. Exception: {GeneralHelper.NewtonsoftJsonStringify(ex2, Formatting.None, null)}");
            }
        }

        /// <summary>
        /// Prompts for an address and checks only its domain suffix.
        /// </summary>
        public static async Task<string> RequestEmailAddress(Page page)
        {
            var emailAddress = await page.DisplayPromptAsync(AppResources.RequestEmailAddressTitle, AppResources.RequestEmailAddressMessage);

            // A null or empty answer skips the check. Any other answer whose trimmed text lacks
            // the fixed agency suffix shows an alert. The alert does not change what is returned,
            // and the returned value is the untrimmed input.
            if (!string.IsNullOrEmpty(emailAddress) && !emailAddress.Trim().EndsWith("@agency.example"))
            {
                await App.ShowAlert(AppResources.EmailAddressInvalidTitle, AppResources.EmailAddressInvalidMessage);
            }

            return emailAddress;
        }

        #endregion

        #region Private Error Report Methods

        /// <summary>
        /// Builds the plain-text crash section for the body, one "name - value" line per field.
        /// </summary>
        private static string GetErrorReportInformation(ErrorReport errorReport)
        {
            StringBuilder errorReportDetails = new StringBuilder();

            errorReportDetails.Append("The app crashed and the MS AppCenter Crashes SDK has detected the crash.");
            errorReportDetails.Append("Below is the crash details reported by the Crashes SDK." + GeneralHelper.FormatWithNewLineTabs(2, 0));

            if (errorReport != null)
            {
                // Each part falls back on its own. With no Device at all, the result is "OemName
                // Unknown OsName Unknown (OsVersion Unknown) Screen Size Unknown".
                var device = $"{errorReport.Device?.OemName ?? "OemName Unknown"} {errorReport.Device?.OsName ?? "OsName Unknown"} ({errorReport.Device?.OsVersion ?? "OsVersion Unknown"}) {errorReport.Device?.ScreenSize ?? "Screen Size Unknown"}";

                AddErrorReportInformation(errorReportDetails, "Id", errorReport.Id);
                // The "f" pattern gives the full long date with a short time in the current
                // culture.
                AddErrorReportInformation(errorReportDetails, "AppStartTime", errorReport.AppStartTime.ToString("f"));
                AddErrorReportInformation(errorReportDetails, "AppErrorTime", errorReport.AppErrorTime.ToString("f"));
                AddErrorReportInformation(errorReportDetails, "Device", device);
                AddErrorReportInformation(errorReportDetails, "StackTrace", errorReport.StackTrace ?? "StackTrace Empty");

                // Only iOS and Android add platform detail lines, and Android adds a second
                // StackTrace line from its own details. Other platforms get just the common lines.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    AddErrorReportInformation(errorReportDetails, "AppProcessIdentifier", errorReport.AppleDetails.AppProcessIdentifier.ToString() ?? "AppProcessIdentifier Unknown");
                    AddErrorReportInformation(errorReportDetails, "ExceptionName", errorReport.AppleDetails.ExceptionName ?? "ExceptionName Unknown");
                    AddErrorReportInformation(errorReportDetails, "ExceptionReason", errorReport.AppleDetails.ExceptionReason ?? "ExceptionReason Unknown");
                    AddErrorReportInformation(errorReportDetails, "ReporterKey", errorReport.AppleDetails.ReporterKey ?? "ReporterKey Unknown");
                    AddErrorReportInformation(errorReportDetails, "Signal", errorReport.AppleDetails.Signal ?? "Signal Unknown");
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    AddErrorReportInformation(errorReportDetails, "StackTrace", errorReport.AndroidDetails.StackTrace ?? "StackTrace Empty");
                    AddErrorReportInformation(errorReportDetails, "ThreadName", errorReport.AndroidDetails.ThreadName ?? "ThreadName Unknown");
                }
            }
            else
            {
                // A null report still yields the heading lines plus this note, so the caller
                // always gets text.
                errorReportDetails.AppendLine("The app crash contains no error report information to append. Appending our own app information.");
                errorReportDetails.AppendLine(string.Empty);
            }

            return errorReportDetails.ToString();
        }

        private static void AddErrorReportInformation(StringBuilder errorReportDetails, string name, string value)
        {
            // Example: the name "Id" and the value "42" give "Id - 42" followed by a newline.
            errorReportDetails.AppendFormat("{0} - {1}{2}", name, value, Environment.NewLine);
        }

        #endregion

        #region Private Send Exception Email Methods

        private static string GetSubjectLine(string deviceId, string tokenSource)
        {
            return $"Source: {tokenSource} - {MagicValues.AppName} - Exception Triggered From DeviceId - {deviceId}";
        }

        /// <summary>
        /// Starts with the version tracker text and two blank lines, then the token line. Any
        /// non-null token, even an empty one, is reported as "SET".
        /// </summary>
        private static string GetBody(string customerAccessToken, string versionInformation)
        {
            return VersionTrackerHelper.LogVersionTrackerInformation() + GeneralHelper.FormatWithNewLineTabs(2, 0) +
                   $"Customer Access Token: {(customerAccessToken != null ? "SET" : "NO CUSTOMER ACCESS TOKEN SET")}";
        }



        #endregion
    }
}
