/*
 * Sends App Center analytics events and crash reports for the app. The event methods wrap their
 * work in a try whose empty catch swallows any exception, so a logging failure never reaches the
 * caller. The constructor starts the SDK and publishes the instance through Current. Tag events go
 * through InternalTagResponse, which appends CustomerId and TagId to optional extra properties
 * built by AddProperties. URL exception events start from CreateBaseProperties and are then
 * enriched from the exception's Data. LogException and FatalApplicationException also write to
 * App.AppLogger or the console and send an email before reporting to Crashes.
 */
using GARLEREX.HuntTag.Configuration;
using GARLEREX.HuntTag.Exceptions;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace GARLEREX.HuntTag.Helpers
{

    public class AppCenterService
    {
        // Observed timestamps can have maximum length of 125 characters.
        // Expect all trackEvent and trackPageView properties maximum length to be 125 characters long also
        private const int MAX_PROPERTY_LENGTH = 125;

        /// <summary>
        /// Holds the most recently constructed instance; it is null until the constructor has run.
        /// </summary>
        private static AppCenterService _current;
        public static AppCenterService Current => _current;

        #region "Constructors"
        /// <summary>
        /// The secret string carries both platform keys as ios=...;android=..., and the SDK uses
        /// the one for the running platform, with Analytics and Crashes enabled. Unlike the event
        /// methods, nothing here catches exceptions.
        /// </summary>
        public AppCenterService(AppCenterOptions appCenterOptions)
        {
            _current = this;
            // Here we will set the specific keys for Android and iOS.
            AppCenter.Start($"ios={appCenterOptions.iOSAppCenterKey};android={appCenterOptions.AndroidAppCenterKey}",
                typeof(Analytics), typeof(Crashes));
            // The task from SetEnabledAsync isn't awaited, so the constructor returns without
            // waiting for crash reporting to be switched on.
            Microsoft.AppCenter.Crashes.Crashes.SetEnabledAsync(true);
        }
        #endregion
        #region "Specific App Application Log Messages"
        public void LogAppStartup()
        {
            try
            {
                Analytics.TrackEvent("HuntTag Application Has Started");
            }
            catch
            {
            }
        }

        public void RegisterDevice(string deviceId)
        {
            try
            {
                Dictionary<string, string> properties;

                // deviceId is sent untrimmed; a null deviceId throws at ToString, the catch
                // swallows it and no event is sent.
                properties = new Dictionary<string, string> { { "DeviceId", deviceId.ToString() } };
                Analytics.TrackEvent("RegisterDevice", properties);
            }
            catch
            {
            }
        }

        public void TooManyAPIRequests(string logKey, HuntTagTooManyRequestsException ex)
        {
            try
            {
                // logKey is both prefixed to the template and passed as the first argument. If
                // this logging throws, the catch skips the event as well.
                App.AppLogger.LogWarning<AppCenter>(logKey + " - {LogKey} - {AppCenterMethod} - Too man requests to Url: {Url}, DeviceId: {DeviceId}.", logKey, nameof(TooManyAPIRequests), ex.Url, App.UniqueDeviceId);
                // Url is trimmed but DeviceId isn't; the exception's Data entries are then added
                // under their own keys.
                Dictionary<string, string> properties = CreateBaseProperties(ex);
                EnrichPropertiesFromExceptionData(ex, properties);

                Analytics.TrackEvent("TooManyAPIRequests", properties);
            }
            catch
            {
            }
        }
        public void AuthenticationUnauthorized(string logKey, HuntTagUnauthorizedException ex)
        {
            try
            {
                // Unlike TooManyAPIRequests, the exception itself is handed to the logger.
                App.AppLogger.LogWarning<AppCenter>(ex, logKey + " - {LogKey} - {AppCenterMethod} - Unauthorized call to Url: {Url}. DeviceId: {DeviceId}.", logKey, nameof(AuthenticationUnauthorized), ex.Url, App.UniqueDeviceId);
                Dictionary<string, string> properties = CreateBaseProperties(ex);
                EnrichPropertiesFromExceptionData(ex, properties);
                Analytics.TrackEvent("AuthenticationUnauthorized", properties);
            }
            catch
            {
            }
        }
        public void RetrieveCustomer(int customerId)
        {
            try
            {
                Analytics.TrackEvent($"RetrieveCustomer");
            }
            catch
            {
            }
        }

        public void BackgroundFetch()
        {
            try
            {
                Analytics.TrackEvent($"Background Fetch Called");
            }
            catch
            {
            }
        }

        public void RetrieveCustomerDetails()
        {
            try
            {
                Analytics.TrackEvent($"RetrieveCustomerDetails");
            }
            catch
            {
            }
        }


        public void CustomerLoginAttempt(string username)
        {
            try
            {
                Analytics.TrackEvent($"CustomerLoginAttempt");
            }
            catch
            {
            }
        }


        #region "Specific Log Messages To Log When Customer Is Tagging An Animal"

        #region "Application"
        internal void QuestionnaireUploaded(int customerId, string tagId)
        {
            try
            {
                // The tag events differ only in their event name and extra properties; CustomerId
                // and TagId are added by InternalTagResponse.
                InternalTagResponse("QuestionnaireUploaded", customerId, tagId);
            }
            catch
            {
            }
        }

        internal void QuestionnaireClicked(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("QuestionnaireClicked", customerId, tagId);
            }
            catch
            {
            }
        }

        internal void TaggingInstructionsHelpClicked(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("TaggingInstructionsHelpClicked", customerId, tagId);
            }
            catch
            {
            }
        }
        internal void TransportationInstructionsHelpClicked(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("TransportationInstructionsHelpClicked", customerId, tagId);
            }
            catch
            {
            }
        }


        internal void TransportationClicked(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("TransportationClicked", customerId, tagId);
            }
            catch
            {
            }
        }

        internal void TagMyAnimalClicked(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("TagMyAnimalClicked", customerId, tagId);
            }
            catch
            {
            }
        }

        internal void TagResponseUploadException(int customerId, string tagId, bool didTagAnimal)
        {
            try
            {
                // bool.ToString capitalises, so didTagAnimal true is sent as DidTagAnimal="True".
                Dictionary<string, string> properties = AddProperties(
                new KeyValuePair<string, string>("DidTagAnimal", didTagAnimal.ToString())
                );
                InternalTagResponse("TagResponseUploadException", customerId, tagId, properties);
            }
            catch
            {
            }
        }

        internal void TagResponseUploadFailure(int customerId, string tagId, bool didTagAnimal, bool isConnected)
        {
            try
            {
                Dictionary<string, string> properties = AddProperties(
                    new KeyValuePair<string, string>("DidTagAnimal", didTagAnimal.ToString()),
                    new KeyValuePair<string, string>("IsConnected", isConnected.ToString())
                    );

                InternalTagResponse("TagResponseUploadFailure", customerId, tagId, properties);
            }
            catch
            {
            }
        }

        internal void AttemptingTagUpload(int customerId, string tagId, bool didTagAnimal, bool isConnected)
        {
            try
            {
                Dictionary<string, string> properties = AddProperties(
                    new KeyValuePair<string, string>("DidTagAnimal", didTagAnimal.ToString()),
                    new KeyValuePair<string, string>("IsConnected", isConnected.ToString())
                    );

                InternalTagResponse("AttemptingTagUpload", customerId, tagId, properties);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds two texts: a plain summary with the values written in, used for the console and
        /// the email, and a placeholder version for App.AppLogger. It then emails the summary and
        /// reports ex to Crashes. memberName, sourceFilePath and sourceLineNumber are empty and
        /// zero when callers don't pass them.
        /// </summary>
        public void LogException(Exception ex, string message,
                        string memberName = "",
                        string sourceFilePath = "",
                        int sourceLineNumber = 0)
        {
            try
            {
                // A null ex throws here; the catch then skips logging, email and crash report
                // alike.
                var stackTrace = ex.StackTrace;

                string exceptionSummary = Environment.NewLine +
                                         "Exception Summary" + Environment.NewLine +
                                         "-----------------" + Environment.NewLine +
                                         $"Message: {message}" + Environment.NewLine +
                                         $"MemberName: {memberName}" + Environment.NewLine +
                                         $"SourceFilePath: {sourceFilePath}" + Environment.NewLine +
                                         $"SourceLineNumber: {sourceLineNumber}" + Environment.NewLine +
                                         $"StackTrack: {stackTrace}" + Environment.NewLine;

                if (App.AppLogger != null)
                {
                    // The message argument is replaced by a template with named placeholders, and
                    // the values go to LogError as separate arguments instead of being written
                    // into the text.
                    message = Environment.NewLine +
                                         "Exception Summary" + Environment.NewLine +
                                         "-----------------" + Environment.NewLine +
                                         "MemberName: {MemberName}" + Environment.NewLine +
                                         "SourceFilePath: {SourceFilePath}" + Environment.NewLine +
                                         "SourceLineNumber: {SourceLineNumber}" + Environment.NewLine +
                                         "StackTrace: {StackTrace}" + Environment.NewLine;
                    App.AppLogger.LogError(ex, message, typeof(AppCenterService), memberName, sourceFilePath, sourceLineNumber, stackTrace);
                }
                else
                {
                    // Without a logger, the console gets the same values as plain text in the
                    // summary.
                    Library.Helpers.LoggingHelper.ConsoleWriteLine(exceptionSummary);
                }

                // The email receives the written-out summary, not the placeholder template.
                EmailException(ex, exceptionSummary);

                Crashes.TrackError(ex);
            }
            catch
            {
            }
        }

        internal void CustomerLoginException(Exception ex)
        {
            try
            {
                Crashes.TrackError(ex);
            }
            catch
            {
            }
        }

        internal void CustomerLoginAuthenticated(int customerId)
        {
            try
            {
                Dictionary<string, string> properties = AddProperties
                (
                new KeyValuePair<string, string>("CustomerId", customerId.ToString())
                );
                Analytics.TrackEvent("CustomerLoginAuthenticated", properties);
            }
            catch
            {
            }
        }

        internal void CustomerLoginFailed(string username)
        {
            try
            {
                // A null or empty username is recorded as "Username Unknown"; any other name is
                // kept, cut to 125 characters.
                Dictionary<string, string> properties = AddProperties
                (
                new KeyValuePair<string, string>("Username", (!string.IsNullOrEmpty(username)) ? username : "Username Unknown")
                );
                Analytics.TrackEvent("CustomerLoginFailed", properties);
            }
            catch
            {
            }
        }

        internal void CustomerConfirmedElectronicTag(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("CustomerConfirmedElectronicTag", customerId, tagId);
            }
            catch
            {
            }
        }


        internal void ShowAbout()
        {
            try
            {
                Analytics.TrackEvent("ShowAbout");
            }
            catch
            {
            }
        }

        internal void ShowSettings()
        {
            try
            {
                Analytics.TrackEvent("ShowSettings");
            }
            catch
            {
            }
        }

        public void NoInternet(Xamarin.Forms.Page page)
        {
            try
            {
                // page?. lets a null page through. The Page value is then null, and TrimProperty
                // returns it unchanged.
                Dictionary<string, string> properties = AddProperties(
                    new KeyValuePair<string, string>("Page", page?.GetType().Name)
                    );
                Analytics.TrackEvent("NoInternet", properties);
            }
            catch
            {
            }
        }
        
        public void OpenedPage(Xamarin.Forms.Page page)
        {
            try
            {
                // page has no null check here, so a null page throws and the catch drops the
                // event.
                Dictionary<string, string> properties = AddProperties(
                    new KeyValuePair<string, string>("Page", page.GetType().Name)
                    );
                Analytics.TrackEvent("OpenedPage", properties);
            }
            catch
            {
            }
        }

        public void OpenedHelpPDF(string pdfPath)
        {
            try
            {
                // Only the file name is sent, e.g. "docs/help/tagging.pdf" becomes "tagging.pdf".
                string filename = System.IO.Path.GetFileName(pdfPath);
                Dictionary<string, string> properties = AddProperties(
                    new KeyValuePair<string, string>("PDF Filename", filename)
                    );
                Analytics.TrackEvent("OpenedHelpPDF", properties);
            }
            catch
            {
            }
        }

        public void ChangedDarkLightMode(string lightDarkMode)
        {
            try
            {
                // The value becomes part of the event name rather than a property, so "Dark"
                // yields the event "ChangedDarkLightMode-Dark". It is not trimmed.
                Analytics.TrackEvent($"ChangedDarkLightMode-{lightDarkMode}");
            }
            catch
            {
            }
        }

        public void ChangedLanguage(string language)
        {
            try
            {
                // As with the display mode, the language is appended to the event name untrimmed.
                Analytics.TrackEvent($"ChangedLanguage-{language}");
            }
            catch
            {
            }
        }

        public void OpenedWebsite(string websiteUrl)
        {
            try
            {
                Dictionary<string, string> properties = AddProperties(
                    new KeyValuePair<string, string>("Website", websiteUrl)
                    );

                Analytics.TrackEvent("OpenedWebsite", properties);
            }
            catch
            {
            }
        }
        #endregion // Log Messages To Log When Customer Is Tagging An Animal

        internal void DisconnectPortalAccount(int customerId)
        {
            try
            {
                Dictionary<string, string> properties = AddProperties(
                new KeyValuePair<string, string>("CustomerId", customerId.ToString())
                );

                Analytics.TrackEvent("DisconnectPortalAccount", properties);
            }
            catch
            {
            }
        }

        internal void AddedTransportationToTag(int customerId, string tagId, int permitNumber)
        {
            try
            {
                // PermitNumber goes in first, and InternalTagResponse then appends CustomerId and
                // TagId.
                Dictionary<string, string> properties = AddProperties(
                new KeyValuePair<string, string>("PermitNumber", permitNumber.ToString())
                );

                InternalTagResponse("AddedTransportationToTag", customerId, tagId, properties);
            }
            catch
            {
            }
        }

        internal void CustomerConfirmedPhysicalTag(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("CustomerConfirmedPhysicalTag", customerId, tagId);
            }
            catch
            {
            }
        }

        internal void QuestionnaireAnswered(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("QuestionnaireAnswered", customerId, tagId);
            }
            catch
            {
            }
        }

        internal void TaggedAnimalUploaded(int customerId, string tagId)
        {
            try
            {
                InternalTagResponse("TaggedAnimalUploaded", customerId, tagId);
            }
            catch
            {
            }
        }

        internal void LogNavigation(string navigationAction)
        {
            try
            {
                // navigationAction itself is the event name, with no properties.
                Analytics.TrackEvent(navigationAction);
            }
            catch
            {
            }
        }

        internal void LogNavigation(string navigationAction, string source, string target)
        {
            try
            {
                // Source and Target skip TrimProperty, so they are sent at full length.
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("Source", source);
                properties.Add("Target", target);

                Analytics.TrackEvent(navigationAction, properties);
            }
            catch
            {
            }
        }
        #endregion // Specific Application Log Messages


        /// <summary>
        /// The message goes to LogFatal as given, not wrapped in a summary. The same text goes to
        /// the console or the email, and ex is then reported to Crashes.
        /// </summary>
        public void FatalApplicationException(Exception ex,  string message)
        {
            try
            {
                if (App.AppLogger != null)
                {
                    App.AppLogger.LogFatal(ex, message);
                }
                else
                {
                    Library.Helpers.LoggingHelper.ConsoleWriteLine(message);
                }
                EmailException(ex, message);

                Crashes.TrackError(ex);
            }
            catch
            {
            }
        }

        #endregion
        #region "Helper Methods"
        private static Dictionary<string, string> CreateBaseProperties(HuntTagBaseUrlException ex)
        {
            // DeviceId stays full length, while Url is cut to 125 characters.
            return new Dictionary<string, string> { { "DeviceId", App.UniqueDeviceId }, { "Url", TrimProperty(ex.Url) } };
        }
        private static void EnrichPropertiesFromExceptionData(HuntTagBaseUrlException ex, Dictionary<string, string> properties)
        {
            // TryAdd skips duplicates, so keys already present, such as DeviceId or Url, keep
            // their base value. A null Data value throws at ToString; the calling method's catch
            // swallows it and the event is dropped.
            foreach (System.Collections.DictionaryEntry de in ex.Data)
            {
                properties.TryAdd(de.Key.ToString(), TrimProperty(de.Value.ToString()));
            }
        }

        /// <summary>
        /// When extra properties are given, that dictionary is reused and gets CustomerId and TagId
        /// added. If it already holds either key, Add throws and the event isn't sent; a null tagId
        /// throws at ToString with the same result. A null eventName is sent as an empty string.
        /// </summary>
        private void InternalTagResponse(
            string eventName,
            int customerId,
            string tagId,
            Dictionary<string, string> properties = null)
        {
            try
            {
                if (properties == null)
                {
                    properties = new Dictionary<string, string>();
                }

                // Add the constants at the end!
                properties.Add("CustomerId", customerId.ToString());
                properties.Add("TagId", tagId.ToString());

                Analytics.TrackEvent(eventName ?? "", properties);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a dictionary from the pairs, trimming each value but not the key. A repeated key
        /// makes Add throw, which the caller's catch swallows. With no pairs, the dictionary is
        /// empty.
        /// </summary>
        private static Dictionary<string, string> AddProperties(params KeyValuePair<string, string>[] keyValues)
        {
            Dictionary<string, string> properties;

            properties = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in keyValues)
            {
                properties.Add(kv.Key, TrimProperty(kv.Value));
            }

            return properties;
        }
        /// <summary>
        /// Passes the exception and text to
        /// SendElectronicCommunicationHelper.SendExceptionEmailAsync without awaiting its task.
        /// </summary>
        private void EmailException(Exception ex, string message)
        {
            // Send Email.....
            SendElectronicCommunicationHelper.SendExceptionEmailAsync(ex, message);
        }
        #endregion

        /// <summary>
        /// Null, empty and values up to 125 characters come back unchanged; a 200-character value
        /// keeps only its first 125 characters.
        /// </summary>
        private static string TrimProperty(string property)
        {
            if (!string.IsNullOrEmpty(property) && property.Length > MAX_PROPERTY_LENGTH)
            {
                property = property.Substring(0, MAX_PROPERTY_LENGTH);
            }

            return property;
        }
    }
}
