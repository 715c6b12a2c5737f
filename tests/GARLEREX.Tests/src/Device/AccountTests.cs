/*
 * Drives the running app through Host, a device with its own folder under Root, by typed steps and
 * screen checks. Afterwards it inspects the files the app left behind, such as the secure storage
 * JSON and the customer database. The DeviceSession helpers Boot, Root, WaitFor, Mail, LoggedIn
 * and Run come in through the using static directive. Each Host is disposed before its folder's
 * files are read or edited for the next start, and some checks are polled with WaitFor rather than
 * asserted once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using GARLEREX.HuntTag;
using Xunit;
using static GARLEREX.Tests.Device.DeviceSession;
using AppClass = GARLEREX.HuntTag.App;

namespace GARLEREX.Tests.Device
{
    /// <summary>
    /// What clears or watches over the account: disconnect, the environment check and the crash
    /// report, each from the program's own start with device files of its own, and the override settings.
    /// </summary>
    [Collection("App")]
    public class AccountTests
    {
        /// <summary>A device of its own with hunter1 logged in.</summary>
        private static Host LoggedInHost(string name)
        {
            // Boot comes first; the host then starts in a folder named after the test, and its
            // first screen is expected to be the no-data page.
            Boot();
            var host = new Host(Path.Combine(Root, name));
            Assert.True(host.Shows("=== TagsNoDataPage"));
            // The screen text is passed as the assert message, so a failure prints what the device
            // showed.
            Assert.True(host.Shows("Login successful.", "tap Log In", "type Username hunter1", "type Password Password1!", "tap LoginButton"), host.Screen);
            Assert.True(host.Shows("=== TagsPage", "tap CloseButton"), host.Screen);
            return host;
        }

        /// <summary>
        /// Follows the Storage stub's layout: the device folder, then files, then
        /// securestorage.json.
        /// </summary>
        private static string SecureStoragePath(string name) => Path.Combine(Root, name, "files", "securestorage.json");

        private static JsonObject SecureStorageOf(string name) => JsonNode.Parse(File.ReadAllText(SecureStoragePath(name))).AsObject();

        [Fact]
        public void DisconnectNeedsTheConfirmWordThenStartsAnEmptyStore()
        {
            using (var host = LoggedInHost("disconnect"))
            {
                // A wrong confirm word must give the Not Disconnected alert instead of
                // disconnecting.
                Assert.True(host.Shows("alert \"Not Disconnected\"", "open Disconnect Portal Account", "answer wrong"));
                Assert.True(host.Shows("Log in with your portal account", "answer OK", "open Disconnect Portal Account", "answer Disconnect", "wait 3", "tap Close"), host.Screen);

                // The no-data page's diagnostics sheet shows the device id, and no token is left.
                Assert.True(host.Shows("alert \"Show Device and Customer Access Token\"", "tap DiagnosticsButton", "answer Show Device and Customer Access Token"));
                // Only the text after the last Show Device and Customer Access Token heading is
                // searched, so screens from before the disconnect don't count.
                Assert.DoesNotContain("eyJ", host.Screen.Substring(host.Screen.LastIndexOf("Show Device and Customer Access Token")));
                Assert.True(host.Shows("=== LoginPage", "answer OK", "tap Log In"));
            }
            // Read only after the host has been disposed.
            var stored = SecureStorageOf("disconnect");
            Assert.False(stored.ContainsKey("CustomerId") || stored.ContainsKey("APIJWT") || stored.ContainsKey("CurrentData"));
            // The customer database file is present again under Documents/Databases after the
            // disconnect.
            Assert.True(File.Exists(Path.Combine(Root, "disconnect", "Documents", "Databases", "customer.db3")));
        }

        [Fact]
        public void ATokenFromAnotherEnvironmentIsClearedAtTheNextStart()
        {
            // Starts and disposes a logged-in host only so that its secure storage is left on
            // disk.
            using (LoggedInHost("environment"))
            {
            }
            var stored = SecureStorageOf("environment");
            // Logging in as hunter1 stored customer id 1001.
            Assert.Equal("1001", (string)stored["CustomerId"]);

            // The same environment in other letters keeps the customer.
            stored["TokenSource"] = Startup.Environment.ToUpperInvariant();
            // The edited JSON is written while no host runs, so the next start reads it.
            File.WriteAllText(SecureStoragePath("environment"), stored.ToJsonString());
            using (var host = new Host(Path.Combine(Root, "environment")))
                Assert.True(host.Shows("=== TagsPage"));
            Assert.True(SecureStorageOf("environment").ContainsKey("CustomerId"));

            // The stored object still holds the earlier edit; only TokenSource changes, now to a
            // different environment name.
            stored["TokenSource"] = "Production";
            File.WriteAllText(SecureStoragePath("environment"), stored.ToJsonString());
            using (var host = new Host(Path.Combine(Root, "environment")))
                Assert.True(WaitFor(() => !SecureStorageOf("environment").ContainsKey("CustomerId")));
            // Once CustomerId is gone, the token must be gone as well.
            Assert.False(SecureStorageOf("environment").ContainsKey("APIJWT"));
        }

        [Fact]
        public void AfterACrashTheNextStartMailsTheReportWhenTheUserAgrees()
        {
            Boot();
            // Mail is counted first, so Skip(before).Single() finds exactly the one report this
            // crash sends.
            var before = Mail().Length;
            using (var host = new Host(Path.Combine(Root, "crash")))
            {
                Assert.True(host.Shows("alert \"Trigger Crash\"", "open Customer Options", "answer Trigger Crash"));
                // Typed without waiting for any text, since the app is expected to exit right
                // after.
                host.Type("answer Yes");
                Assert.True(host.Exited());
            }
            // A second start in the same folder must offer the report from the crash.
            using (var host = new Host(Path.Combine(Root, "crash")))
            {
                Assert.True(host.Shows("alert \"App Crash\""));
                Assert.True(host.Shows("alert \"Files Sent\"", "answer Yes"));
            }
            var report = Mail().Skip(before).Single();
            Assert.Contains("APP CRASH", report);
            Assert.Contains("TestCrashException", report);
        }

        [Fact]
        public async Task OverrideSettingsApplyAndValuesOfTheWrongTypeKeepTheDefaults()
        {
            // Uses the shared logged-in session rather than a host of its own.
            LoggedIn();
            using var dynamo = new AmazonDynamoDBClient("testing", "testing", RegionEndpoint.USWest2);
            // Creates the AppSettingsOverride table, keyed by Environment, only when it does not
            // exist yet.
            if (!(await dynamo.ListTablesAsync()).TableNames.Contains("AppSettingsOverride"))
                await dynamo.CreateTableAsync(new CreateTableRequest
                {
                    TableName = "AppSettingsOverride", BillingMode = BillingMode.PAY_PER_REQUEST,
                    KeySchema = new List<KeySchemaElement> { new KeySchemaElement("Environment", KeyType.HASH) },
                    AttributeDefinitions = new List<AttributeDefinition> { new AttributeDefinition("Environment", ScalarAttributeType.S) }
                });
            // Puts one whole item for the current environment, replacing the previous round's
            // item; LogLevel is always Information and AppLoginAllowed is always a real boolean.
            Task Override(bool login, AttributeValue api, AttributeValue frequency) => dynamo.PutItemAsync("AppSettingsOverride", new Dictionary<string, AttributeValue>
            {
                ["Environment"] = new AttributeValue(Startup.Environment), ["LogLevel"] = new AttributeValue("Information"),
                ["AppLoginAllowed"] = new AttributeValue { BOOL = login }, ["APIAccessAllowed"] = api, ["APICallFrequencyMilliseconds"] = frequency
            });

            // Round one: login off, APIAccessAllowed as the string no instead of a boolean, and a
            // valid 45000 ms frequency.
            await Override(false, new AttributeValue("no"), new AttributeValue { N = "45000" });
            AppClass.UpdateOverrideSettings();
            Assert.True(WaitFor(() => !AppClass.AppLoginAllowed));
            Assert.True(WaitFor(() => Startup.AppOptions.BackgroundRepeatMilliseconds == 45000));
            // Asserted once, because the WaitFor calls above already saw this round applied; the
            // wrongly typed flag leaves API access allowed.
            Assert.True(AppClass.APIRequestsAreAllowed);
            // With login off, tapping LoginButton must raise Login Unavailable; the next steps
            // close the alert and the login page.
            Assert.Contains("alert \"Login Unavailable\"", Run("open Login", "tap LoginButton"));
            Run("answer OK", "tap Cancel");

            // Round two: login back on, API access a real false, and the frequency as the string
            // often.
            await Override(true, new AttributeValue { BOOL = false }, new AttributeValue("often"));
            AppClass.UpdateOverrideSettings();
            Assert.True(WaitFor(() => !AppClass.APIRequestsAreAllowed));
            Assert.True(AppClass.AppLoginAllowed);
            // The wrongly typed frequency leaves the 45000 from round one in place.
            Assert.Equal(45000, Startup.AppOptions.BackgroundRepeatMilliseconds);

            // Round three sets every value with its right type, so both API access and the 30000
            // ms frequency must follow.
            await Override(true, new AttributeValue { BOOL = true }, new AttributeValue { N = "30000" });
            AppClass.UpdateOverrideSettings();
            Assert.True(WaitFor(() => AppClass.APIRequestsAreAllowed && Startup.AppOptions.BackgroundRepeatMilliseconds == 30000));
        }
    }
}
