/*
 * Fills the transportation form of the elk tag applied by TaggingTests, confirms it, and uploads
 * it. The form only unlocks Review when a record is complete. The uploaded tag response must then
 * carry exactly one transportation entry with the typed names and phone numbers.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Views;
using HuntTagDevice;
using Xunit;
using static GARLEREX.Tests.Device.DeviceSession;
using AppClass = GARLEREX.HuntTag.App;

namespace GARLEREX.Tests.Device
{
    /// <summary>The transportation form of an applied tag, its review and instructions, and its upload.</summary>
    [Collection("App")]
    public class TransportationTests
    {
        [Fact]
        public async Task ACompleteRecordIsConfirmedAndUploadedWithTheTag()
        {
            // TagTheElk does nothing if the tag was already applied in this process; otherwise it
            // applies it first, because the transportation button needs an applied tag.
            TaggingTests.TagTheElk();
            TaggingTests.Open(0, "Late Bull Elk", "Transportation");
            Assert.True(WaitFor(() => Screen.ShownPage is TransportationForm), Run("screen"));

            // A record is either blank or complete, and sent by transport.
            const string ReviewDisabled = "Button \"Review\" (disabled)";
            Run("type Transporter1 Sam Carter", "type TransporterPhoneNumber1 928-555-0101", "check ToTransport1");
            Assert.Contains(ReviewDisabled, Run("screen"));
            // Choosing a second way of sending raises an alert, and after it is dismissed Review
            // is still disabled.
            Assert.Contains("Please answer the transportation questions", Run("check ToShip1"));
            Assert.Contains(ReviewDisabled, Run("answer OK"));
            Run("check ToTransport1");
            Run("type Destination1 Flagstaff processor", "type CarcassDescription1 Quartered bull elk", "type TagHolderPhoneNumber1 928-555-0199");
            // With destination, description and the holder's phone added, the record is complete
            // and Review is enabled.
            Assert.DoesNotContain(ReviewDisabled, Run("screen"));

            Run("tap Review");
            Assert.True(WaitFor(() => Screen.ShownPage is TransportationFormReview), Run("screen"));
            Run("tap ConfirmTagQuestionnaire", "answer Confirm");
            Assert.True(WaitFor(() => Screen.ShownPage is TransportationInstructionsPage), Run("screen"));
            Assert.Contains("Carcass transportation code: CT3M8P", Run("check ConfirmInstructionsCheckbox"));
            Run("tap Complete");
            Assert.True(WaitFor(() => Screen.ShownPage is TagsPage), Run("screen"));
            // Completing the form must leave API syncing unlocked, or later uploads would not run.
            Assert.False(AppClass.IsAPISyncingLocked);

            await AppClass.CustomerApi.UploadTagResponses();
            // Single fails if the elk response is missing or carries more or fewer than one
            // transportation record.
            var uploaded = JsonNode.Parse(File.ReadAllText(Api.DataPath))["tagResponses"].AsArray()
                .Single(r => (string)r["id"] == "T-1001-ELK")["transportationInfo"].AsArray().Single();
            Assert.Equal(("Sam Carter", "928-555-0101", "928-555-0199"),
                ((string)uploaded["transporter"], (string)uploaded["transporterPhoneNumber"], (string)uploaded["tagHolderPhoneNumber"]));
        }
    }
}
