using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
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
        private readonly ServerFixture _server;

        public MailAndReportTests(ServerFixture server)
        {
            _server = server;
        }

        private SendGridElectronicCommunication Sender(string key)
        {
            return new SendGridElectronicCommunication(new SendGridClient(new SendGridClientOptions { ApiKey = key, Host = _server.BaseUrl.TrimEnd('/') }));
        }

        [Fact]
        public async Task TextAndHtmlMailAreKeptWithTheirAttachment()
        {
            var attachment = Path.Combine(Path.GetTempPath(), "hunttag-report-" + Path.GetRandomFileName() + ".txt");
            File.WriteAllText(attachment, "harvest report");
            var files = new List<string> { attachment };
            var sender = Sender("local-sendgrid-key");

            Assert.Equal((true, HttpStatusCode.OK), await sender.SendTextEmail(true, "app@localhost", "App", "dev@localhost", "Dev", "Text mail", "plain body", files));
            Assert.Equal((true, HttpStatusCode.Accepted), await sender.SendHtmlEmail(false, "app@localhost", "App", "dev@localhost", "Dev", "Html mail", "<p>body</p>", files));
            Assert.Equal((false, HttpStatusCode.Unauthorized), await Sender("wrong-key").SendTextEmail(false, "a@localhost", "A", "b@localhost", "B", "Refused", "x", null));

            var kept = Directory.GetDirectories(_server.Settings.MailDir)
                .ToDictionary(d => (string)JsonNode.Parse(File.ReadAllText(Path.Combine(d, "message.json")))["subject"]);
            Assert.Equal(new[] { "Html mail", "Text mail" }, kept.Keys.OrderBy(k => k));
            foreach (var (subject, type) in new[] { ("Text mail", "text/plain"), ("Html mail", "text/html") })
            {
                var message = JsonNode.Parse(File.ReadAllText(Path.Combine(kept[subject], "message.json")));
                Assert.Equal(type, (string)message["content"][0]["type"]);
                Assert.Equal("harvest report", File.ReadAllText(Path.Combine(kept[subject], Path.GetFileName(attachment))));
            }
            File.Delete(attachment);
        }

        [Fact]
        public async Task SalesReportsAreSummedFromTheStandInsFiles()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            AppStoreConnectApi.BaseUrl = _server.BaseUrl;
            var api = new AppStoreConnectApi("local-token");

            async Task<string> Report(ReportType type, int month, int day)
            {
                var sb = new StringBuilder();
                await api.GetSalesReport(sb, type, new System.DateTime(2026, month, day));
                return sb.ToString();
            }

            int Units(string report) => int.Parse(Regex.Match(report, @"Total Units on .*: (\d+)").Groups[1].Value);

            Assert.Equal(15, Units(await Report(ReportType.DAILY, 12, 13)));
            Assert.Equal(87, Units(await Report(ReportType.WEEKLY, 12, 14)));
            Assert.Equal(336, Units(await Report(ReportType.MONTHLY, 12, 14)));
            Assert.Contains("No Data Found", await Report(ReportType.DAILY, 12, 12));
        }
    }
}
