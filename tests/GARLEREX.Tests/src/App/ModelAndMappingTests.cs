/*
 * Checks the app's model helpers and object mapping: customer validity, name and address
 * formatting, tag descriptions, permit numbers and unit lists, the tag card view model's date
 * rules, and the mapping of tag responses and hunted units to the shared server models. The tag
 * card and mapping tests boot the device session before they read App.CurrentDate or App.Mapper.
 * The first two tests work on plain objects only.
 */
using System;
using System.Collections.Generic;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.Shared.HuntTagApp.RequestResponse;
using GARLEREX.Tests.Device;
using Xunit;
using SharedModels = GARLEREX.Shared.HuntTagApp.Models;

namespace GARLEREX.Tests.App
{
    [Collection("App")]
    public class ModelAndMappingTests
    {
        [Fact]
        public void CustomerAndAddressRules()
        {
            // Null and Id 0 are both invalid, while any other id, such as 5, passes even with
            // every other field unset.
            Assert.False(Customer.IsValid(null));
            Assert.False(Customer.IsValid(new Customer { Id = 0 }));
            Assert.True(Customer.IsValid(new Customer { Id = 5 }));

            // A last name made of a single space is dropped, and so is the joining space.
            Assert.Equal("Pat", new Customer { FirstName = "Pat", LastName = " " }.FullName());
            // The empty city is skipped along with its comma, leaving street then state code.
            Assert.Equal("1 Main St, AZ", new Address { Street1 = "1 Main St", City = "", StateCode = "AZ" }.FullAddress());
        }

        [Fact]
        public void TagDescriptionPermitAndUnits()
        {
            // A draw tag with two units, set beside an OTC tag that has OTCTagId and a
            // HuntDescription but no draw fields.
            var draw = new Tag { Year = 2026, Species = "Elk", IsDrawHunt = true, HuntNumber = "3042", DrawTagId = 118733,
                GMUS = new List<GMU> { new GMU { UnitVariantCode = "22" }, new GMU { UnitVariantCode = "24A" } } };
            var otc = new Tag { Year = 2026, Species = "Turkey", OTCTagId = 55, HuntDescription = "Spring Turkey" };

            // The draw tag's description is year then species, while the OTC tag uses its
            // HuntDescription as given.
            Assert.Equal("2026 Elk", draw.GetHuntDescription());
            Assert.Equal("Spring Turkey", otc.GetHuntDescription());
            // A draw permit reads hunt number, dash, draw tag id; an OTC permit is just the OTC
            // tag id.
            Assert.Equal("3042 - 118733", draw.GetPermitHuntNumber());
            Assert.Equal("55", otc.GetPermitHuntNumber());
            Assert.Equal("22, 24A", draw.FormatGMUS(false));
            // Passing true gives an empty string even though the tag has units.
            Assert.Equal(string.Empty, draw.FormatGMUS(true));
        }

        [Fact]
        public void TagCardRulesAgreeOnTheFirstPass()
        {
            DeviceSession.Boot();
            // Dates are set relative to App.CurrentDate, read after Boot, so the windows keep the
            // same place around today whenever the test runs.
            var today = GARLEREX.HuntTag.App.CurrentDate;
            var answered = new TagResponse { IsTagAppliedOrQuestionnaireAnswered = true };

            // Tagged in a hunt that ended yesterday: the codes still show, so the card is enabled.
            var ended = new TagDetailsListViewModel(new Tag { LegalHunt1StartDate = today.AddDays(-9), LegalHunt1EndDate = today.AddDays(-1) },
                new TagResponse { IsTagAppliedOrQuestionnaireAnswered = true, DidTagAnimal = true });
            Assert.True(ended.ShowTagValidationCodes && ended.IsEnabled);
            // Answered before the hunt opens.
            var ahead = new TagDetailsListViewModel(new Tag { LegalHunt1StartDate = today.AddDays(5), LegalHunt1EndDate = today.AddDays(9) }, answered);
            Assert.True(ahead.HuntNotYetOpen && ahead.TagIsValid);
            // Inside the first of two windows the hunt is open.
            var firstWindow = new TagDetailsListViewModel(new Tag { LegalHunt1StartDate = today.AddDays(-2), LegalHunt1EndDate = today.AddDays(2),
                LegalHunt2StartDate = today.AddDays(10), LegalHunt2EndDate = today.AddDays(15) }, answered);
            // Today falls two days into the first window, ten days before the second window opens.
            Assert.False(firstWindow.HuntNotYetOpen);
        }

        [Fact]
        public void TagResponsesMapToTheServerRequest()
        {
            DeviceSession.Boot();
            var mapper = GARLEREX.HuntTag.App.Mapper;
            // A draw response: DrawTagId 12 and KillUnitId 3, which match the KillUnit GMU with
            // code 6A.
            var response = new TagResponse { Id = "T-9", DrawTagId = 12, HuntNumber = "A1", KillUnitId = 3, KillUnit = new GMU { Id = 3, UnitVariantCode = "6A" }, TaggedOn = new DateTime(2026, 12, 1) };

            var draw = mapper.Map<SaveTagRequest>(response);
            Assert.Equal("T-9", draw.Id);
            Assert.Equal("A1", draw.HuntNumber);
            // On a draw tag the hunt number stays in HuntNumber and OTCClassCode is empty.
            Assert.Equal(string.Empty, draw.OTCClassCode);
            Assert.Equal("6A", draw.KillUnitCode);
            Assert.Equal(new DateTime(2026, 12, 1), draw.TaggedOn);

            // With DrawTagId 0 the same HuntNumber A1 moves to OTCClassCode, and with KillUnitId 0
            // the kill unit code stays empty even though KillUnit is still set.
            response.DrawTagId = 0;
            response.KillUnitId = 0;
            var otc = mapper.Map<SaveTagRequest>(response);
            Assert.Equal(string.Empty, otc.HuntNumber);
            Assert.Equal("A1", otc.OTCClassCode);
            Assert.Equal(string.Empty, otc.KillUnitCode);

            // The local GMUHunted maps TagId to TagResponseId and GMUId to UnitVariantId; the
            // tuple compares all four values in one assert.
            var hunted = mapper.Map<SharedModels.GMUHunted>(new GMUHunted { TagId = "T-9", GMUId = 44, HuntUnitVariantCode = "6A", DaysHunted = 3, IsKillUnit = true });
            Assert.Equal(("T-9", 44, 3, true), (hunted.TagResponseId, hunted.UnitVariantId, hunted.DaysHunted, hunted.IsKillUnit));
        }
    }
}
