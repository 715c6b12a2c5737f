/*
 * Drives the library's SendGrid email sender and App Store Connect sales-report reader against a
 * local HTTP server shared through the Servers collection fixture. The mail test checks the status
 * codes for text and HTML mail that carry a file attachment. The report tests set the static base
 * URL, request daily, weekly and monthly reports, and read the unit total from the text written
 * into a StringBuilder.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GARLEREX.Library.Code.Apple;
using GARLEREX.Library.ContactMechanisms;
using SendGrid;
using Xunit;

namespace GARLEREX.Tests.Servers
{
    /// <summary>The library's SendGrid sender and App Store Connect reader against the stand-in server.</summary>
    [Collection("Servers")]
    public class MailAndReportTests
    {
        /// <summary>
        /// The fixture is shared across the collection, so its BaseUrl points every test at the
        /// same running server.
        /// </summary>
        private readonly ServerFixture _server;

        public MailAndReportTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task TextAndHtmlMailAreSentWithTheirAttachment()
        {
            var attachment = Path.Combine(Path.GetTempPath(), "hunttag-report-" + Path.GetRandomFileName() + ".txt");
            File.WriteAllText(attachment, "harvest report");
            var files = new List<string> { attachment };
            var sender = new SendGridElectronicCommunication(new SendGridClient(new SendGridClientOptions { ApiKey = "local-sendgrid-key", Host = _server.BaseUrl.TrimEnd('/') }));

            // The two calls expect different statuses, OK for text and Accepted for HTML, so each
            // result carries the status the server returned.
            Assert.Equal((true, HttpStatusCode.OK), await sender.SendTextEmail(true, "app@localhost", "App", "dev@localhost", "Dev", "Text mail", "plain body", files));
            Assert.Equal((true, HttpStatusCode.Accepted), await sender.SendHtmlEmail(false, "app@localhost", "App", "dev@localhost", "Dev", "Html mail", "<p>body</p>", files));
            // The attachment is deleted only after both sends, since each send is given its path
            // in the files list.
            File.Delete(attachment);
        }

        [Fact]
        public async Task SalesReportsAreSummedFromTheStandInsFiles()
        {
            // Invariant culture keeps the report's number formatting and parsing independent of
            // the machine's locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // BaseUrl is static, so it is set before the API is constructed and it applies to
            // every instance.
            AppStoreConnectApi.BaseUrl = _server.BaseUrl;
            var api = new AppStoreConnectApi("local-token");

            async Task<string> Report(ReportType type, int month, int day)
            {
                var sb = new StringBuilder();
                await api.GetSalesReport(sb, type, new System.DateTime(2026, month, day));
                return sb.ToString();
            }

            // Takes the digits after the "Total Units on" line from the report text. int.Parse
            // throws if that line is missing.
            int Units(string report) => int.Parse(Regex.Match(report, @"Total Units on .*: (\d+)").Groups[1].Value);

            Assert.Equal(15, Units(await Report(ReportType.DAILY, 12, 13)));
            Assert.Equal(87, Units(await Report(ReportType.WEEKLY, 12, 14)));
            Assert.Equal(336, Units(await Report(ReportType.MONTHLY, 12, 14)));
            // A day with no report produces a No Data Found message instead of a total.
            Assert.Contains("No Data Found", await Report(ReportType.DAILY, 12, 12));
        }

        [Fact]
        public async Task SalesReportsWithCrLfLinesAreSummed()
        {
            AppStoreConnectApi.BaseUrl = _server.BaseUrl;
            var sb = new StringBuilder();
            await new AppStoreConnectApi("local-token").GetSalesReport(sb, ReportType.DAILY, new System.DateTime(2026, 12, 14));

            // A report whose lines end in CRLF is still split into rows and summed, which gives 9
            // units here.
            Assert.Equal("9", Regex.Match(sb.ToString(), @"Total Units on .*: (\d+)").Groups[1].Value);
        }
    }
}
