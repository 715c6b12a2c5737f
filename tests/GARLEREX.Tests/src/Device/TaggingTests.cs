/*
 * Runs the hunter's tagging flows on the shared, logged-in app through Run commands. Afterwards,
 * reads what was stored through CustomerApi, and what the server received through the data file at
 * Api.DataPath. Open brings a given customer's card into view and taps one of its buttons.
 * TagTheElk applies the elk tag at most once per process, so TransportationTests can rely on that
 * tag whatever order the tests run in.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Views;
using HuntTagDevice;
using Xamarin.Essentials;
using Xunit;
using static GARLEREX.Tests.Device.DeviceSession;
using AppClass = GARLEREX.HuntTag.App;

namespace GARLEREX.Tests.Device
{
    /// <summary>Tagging, the questionnaire and the upload, run on the device as a hunter would.</summary>
    [Collection("App")]
    public class TaggingTests
    {
        /// <summary>
        /// This is the screen text of the Continue button while the questionnaire is incomplete;
        /// the tests check that it appears and goes away as answers are filled in.
        /// </summary>
        private const string Disabled = "Button \"Continue\" (disabled)";

        /// <summary>Back on the tags page, swipes to the customer at that position and taps the button on the card of the hunt.</summary>
        internal static void Open(int customerPosition, string hunt, string button)
        {
            // LoggedIn returns the app to a logged-in state whatever the previous test left, and
            // My Tags then brings back TagsPage.
            LoggedIn();
            Run("open My Tags");
            Assert.True(WaitFor(() => Screen.ShownPage is TagsPage), Run("screen"));
            var tags = ((TagsPage)Screen.ShownPage).TagsViewModel;
            var customerId = tags.Customers[customerPosition].CustomerId;
            // Swipes at most once per customer and stops at the wanted one, so an id that never
            // comes round fails the Assert below instead of looping; for example, going from
            // position 0 to position 1 takes one swipe.
            for (var swipes = 0; swipes < tags.Customers.Count && tags.CurrentCustomerIdentification.CustomerId != customerId; swipes++)
                Run("swipe right");
            Assert.Equal(customerId, tags.CurrentCustomerIdentification.CustomerId);
            TapOnCard(hunt, button);
        }

        /// <summary>
        /// This reads the response the app stored for the tag id.
        /// </summary>
        private static Task<TagResponse> Stored(string tagId) => AppClass.CustomerApi.FindTagResponseAsync(tagId);

        /// <summary>
        /// The flag is static so it lasts across test classes, and it is set only after the whole
        /// flow succeeds, so a failed run is tried again next time.
        /// </summary>
        private static bool _elkTagged;

        [Fact]
        public async Task TagMyAnimalNeedsEveryAnswerThenConfirmsTheTag()
        {
            TagTheElk();

            var response = await Stored("T-1001-ELK");
            // Queued for upload, unless the app's background sync has uploaded it already.
            Assert.True(response.IsTagAppliedOrQuestionnaireAnswered && response.DidTagAnimal && (response.IsTagResponseReadyToUpload || response.IsUploaded));
            Assert.NotNull(response.TaggingInstructionsConfirmedOn);
            Assert.Equal("6A", response.KillUnit.UnitVariantCode);
            var hunted = await AppClass.CustomerApi.FindGMUSHuntedAsync("T-1001-ELK");
            // The two steppers set 3 and 2 days, and the stored hunted days add up to 5.
            Assert.Equal(5, hunted.Sum(h => h.DaysHunted));
        }

        /// <summary>The tag my animal job on the screen, until it has applied the tag once; transportation needs that tag.</summary>
        internal static void TagTheElk()
        {
            if (_elkTagged)
                return;
            Open(0, "Late Bull Elk", "Tag My Animal");
            Assert.True(WaitFor(() => Screen.ShownPage is HunterTaggingQuestionnaire), Run("screen"));

            // The days per unit, the species and the shot are answered first, but Continue stays
            // disabled until the animal details and both antler point counts are also set.
            Run("set Stepper#1 3", "set Stepper#2 2", "check Rocky Mountain Elk", "check DidShoot");
            Assert.Contains(Disabled, Run("screen"));
            Run("tap RadioButton#3", "check Antlered");
            Assert.Contains(Disabled, Run("screen"));
            Run("set LeftPointsStepper 5", "set RightPointsStepper 6");
            Assert.DoesNotContain(Disabled, Run("screen"));

            Run("tap Continue");
            Assert.True(WaitFor(() => Screen.ShownPage is HunterTaggingQuestionnaireReview), Run("screen"));
            Run("tap ConfirmTagQuestionnaire");
            Assert.True(WaitFor(() => Screen.ShownPage is TaggingInstructionsPage), Run("screen"));
            // The validation code is shown once the instructions checkbox is ticked.
            Assert.Contains("Tag validation code: EL7Q4K", Run("check ConfirmInstructionsCheckbox"));
            Run("tap Complete");
            Assert.True(WaitFor(() => Screen.ShownPage is TagsPage), Run("screen"));
            _elkTagged = true;
        }

        [Fact]
        public async Task TheQuestionnaireNeedsDaysInAUnitWhenHunted()
        {
            // Position 1 is the second customer, whose card carries the deer hunt.
            Open(1, "Youth Late Deer", "Questionnaire");
            Assert.True(WaitFor(() => Screen.ShownPage is HunterTaggingQuestionnaire), Run("screen"));

            Run("check DidHuntYes", "check DidShoot");
            // Having hunted and shot is not enough, because the days hunted in a unit are still
            // missing; 2 days then enables Continue.
            Assert.Contains(Disabled, Run("screen"));
            Run("set Stepper#1 2");
            Assert.DoesNotContain(Disabled, Run("screen"));

            Run("tap Continue");
            Assert.True(WaitFor(() => Screen.ShownPage is HunterTaggingQuestionnaireReview), Run("screen"));
            // With no animal tagged, the review lists the unit hunted.
            Assert.Contains("CollectionView [OtherUnitsHuntedView] 1 item", Run("screen"));
            Run("tap ConfirmTagQuestionnaire");
            Assert.True(WaitFor(() => Screen.ShownPage is TagsPage), Run("screen"));

            var response = await Stored("T-1002-DEER");
            Assert.True(response.IsTagAppliedOrQuestionnaireAnswered && (response.IsTagResponseReadyToUpload || response.IsUploaded));
            Assert.False(response.DidTagAnimal);
            // The single stepper's 2 days are the only hunted days stored for this tag.
            Assert.Equal(2, (await AppClass.CustomerApi.FindGMUSHuntedAsync("T-1002-DEER")).Sum(h => h.DaysHunted));
        }

        [Fact]
        public async Task UploadKeepsResponsesPendingUntilTheServerSaysSuccess()
        {
            // Offline, and then with a token the server refuses, neither this upload nor the
            // app's own background sync gets the response through.
            LoggedIn();
            // The questionnaire is answered while offline, so the response can only be queued.
            Run("offline");
            Open(0, "Archery-Only Deer (OTC)", "Questionnaire");
            Assert.True(WaitFor(() => Screen.ShownPage is HunterTaggingQuestionnaire), Run("screen"));
            // Continue is tapped with no answers given, and the form lets it through.
            Run("tap Continue");
            Assert.True(WaitFor(() => Screen.ShownPage is HunterTaggingQuestionnaireReview), Run("screen"));
            Run("tap ConfirmTagQuestionnaire");
            Assert.True(WaitFor(() => Screen.ShownPage is TagsPage), Run("screen"));
            AppClass.UnlockAPISyncing();

            // A missing tagResponses array gives null through ?., and == true turns that null into
            // false.
            bool Uploaded() => JsonNode.Parse(File.ReadAllText(Api.DataPath))["tagResponses"]?.AsArray()
                .Any(r => (string)r["id"] == "T-1001-OTCDEER") == true;

            // Three uploads in a row: offline, then online with a bad token, then with the saved
            // token restored. Only the last one may mark the response uploaded and reach the
            // server file.
            await AppClass.CustomerApi.UploadTagResponses();
            Assert.False(Uploaded());
            Assert.False((await Stored("T-1001-OTCDEER")).IsUploaded);

            var token = await SecureStorage.GetAsync("APIJWT");
            await SecureStorage.SetAsync("APIJWT", "not-a-token");
            Run("online");
            await AppClass.CustomerApi.UploadTagResponses();
            Assert.False(Uploaded());
            Assert.False((await Stored("T-1001-OTCDEER")).IsUploaded);

            // Restoring the saved token also leaves SecureStorage as later tests expect it.
            await SecureStorage.SetAsync("APIJWT", token);
            await AppClass.CustomerApi.UploadTagResponses();
            Assert.True(Uploaded());
            Assert.True((await Stored("T-1001-OTCDEER")).IsUploaded);
        }
    }
}
