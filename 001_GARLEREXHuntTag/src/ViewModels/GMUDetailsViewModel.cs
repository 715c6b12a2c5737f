/*
 * Tracks days hunted in one GMU of a tag: it derives the most legal days from the tag's one or two
 * hunt windows and marks whether this GMU is the kill unit chosen on the shared
 * TagDetailsViewModel. Each assignment to DaysHunted or IsKillUnit sends a ValidateQuestionnaire
 * message from App.CustomerApi, even when the value did not change.
 */
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using Xamarin.Forms;
using static GARLEREX.HuntTag.Resources.AppResources;

namespace GARLEREX.HuntTag.ViewModels
{
    public class GMUDetailsViewModel : CustomerBaseViewModel
    {
        Tag _tag;
        GMU _gmu;
        int _maxHuntDays;
        int _daysHunted;
        bool _isKillUnit;

        public Tag Tag => _tag;
        public GMU GMU => _gmu;
        public GMUDetailsViewModel(TagDetailsViewModel tagDetails, Tag tag, GMU gmu)
        {
            // Set first, because GetIsKillUnit below reads CurrentTagDetails.
            CurrentTagDetails = tagDetails;
            _tag = tag;
            _gmu = gmu;
            MaxHuntDays = CalculateMaxHuntDays();
            DaysHunted = 0;
            IsKillUnit = GetIsKillUnit();
        }

        int CalculateMaxHuntDays()
        {
            TestingHelper.AddSecondHuntIfRequired(_tag);
            // Both ends count: a window whose end is two days after its start gives 2 + 1 = 3
            // days; the second window counts only when both its dates are set.
            int hunt1DaysCount = _tag == null ? 0 : (int)(_tag.LegalHunt1EndDate.Date - _tag.LegalHunt1StartDate.Date).TotalDays + 1;
            int hunt2DaysCount = _tag == null || _tag.LegalHunt2StartDate == null || _tag.LegalHunt2EndDate == null ? 0 : (int)(_tag.LegalHunt2EndDate.Value.Date - _tag.LegalHunt2StartDate.Value.Date).TotalDays + 1;
            return hunt1DaysCount + hunt2DaysCount;
        }
        public int MaxHuntDays { get => _maxHuntDays; set => SetProperty(ref _maxHuntDays, value); }
        /// <summary>
        /// Resetting to zero re-checks the kill unit and, if this GMU holds it, clears the
        /// selection on the shared tag details.
        /// </summary>
        public int DaysHunted { get => _daysHunted; set { SetProperty(ref _daysHunted, value); if (value == 0) { IsKillUnit = GetIsKillUnit(); if (IsKillUnit == true) { CurrentTagDetails.SelectedKillUnit = null; CurrentTagDetails.HasSelectedKillUnit = false; } } MessagingCenter.Send(App.CustomerApi, "ValidateQuestionnaire"); } }
        public bool IsKillUnit { get => _isKillUnit; set { SetProperty(ref _isKillUnit, value); MessagingCenter.Send(App.CustomerApi, "ValidateQuestionnaire"); } }
        bool GetIsKillUnit() => CurrentTagDetails.SelectedKillUnit != null && CurrentTagDetails.SelectedKillUnit.GMU.UnitVariantCode == GMU.UnitVariantCode;
    }
}
