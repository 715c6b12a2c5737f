/*
 * Holds the state of one hunting tag's detail screen. It wraps a Tag, builds child view models for
 * the tag's GMUs, sub species, species classes and archery weapon codes, and derives date- and
 * answer-based flags for binding. The constructor registers the instance as CurrentTagDetails
 * before filling the lists, so each GMU child view model receives this instance. Kill-unit,
 * antler-point and GMU-list changes all go through UpdateHasGMUS, which recomputes the kill-unit
 * flags and sends a "ValidateQuestionnaire" message through MessagingCenter. The date rules read
 * App.CurrentDate and CurrentTagResponse only when CalculateRules runs, and that private method is
 * called only from the constructor.
 */
using AutoMapper;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.ViewModels
{
    public class TagDetailsViewModel : CustomerBaseViewModel
    {
        #region WrappedTagModelAPIReadonlyViewModels 

        /// <summary>
        /// Assigned only in the constructor. Every Populate and Get helper reads this field, not
        /// the Tag property.
        /// </summary>
        private Tag _tag;
        public Tag Tag
        {
            get { return _tag; }
        }

        /// <summary>
        /// The three lists are never replaced, only cleared and refilled by their Populate methods,
        /// so a binding that holds the collection instance keeps seeing its current contents.
        /// </summary>
        private ObservableCollection<SubSpeciesDetailsViewModel> _subSpeciesList = new ObservableCollection<SubSpeciesDetailsViewModel>();

        public ObservableCollection<SubSpeciesDetailsViewModel> SubSpeciesList
        {
            get { return _subSpeciesList; }
        }

        private ObservableCollection<SpeciesClassDetailViewModel> _speciesClassDetailList = new ObservableCollection<SpeciesClassDetailViewModel>();

        public ObservableCollection<SpeciesClassDetailViewModel> SpeciesClassDetailList
        {
            get { return _speciesClassDetailList; }
        }

        private ObservableCollection<ArcheryWeaponViewModel> _archeryWeaponList = new ObservableCollection<ArcheryWeaponViewModel>();

        public ObservableCollection<ArcheryWeaponViewModel> ArcheryWeaponList
        {
            get { return _archeryWeaponList; }
        }

        #endregion WrappedTagModelAPIReadonlyViewModels 

        #region WrappedGMUReadonlyViewModels

        /// <summary>
        /// PopulateGMUS fills GMUList for draw hunts and OTCGMUList for any other tag, so for a
        /// given tag at most one of the two starts non-empty.
        /// </summary>
        public ObservableCollection<GMUDetailsViewModel> GMUList { get; set; } = new ObservableCollection<GMUDetailsViewModel>();
        public ObservableCollection<GMUDetailsViewModel> OTCGMUList { get; set; } = new ObservableCollection<GMUDetailsViewModel>();

        #endregion WrappedGMUReadonlyViewModels

        public TagDetailsViewModel(Tag tag)
        {
            _tag = tag;
            // This must run before PopulateGMUS, because AddGMUSToList passes CurrentTagDetails
            // into every GMUDetailsViewModel.
            CurrentTagDetails = this;

            // PopulateGMUS ends with UpdateHasGMUS. No kill unit is selected yet, so both
            // kill-unit flags start false.
            PopulateGMUS(_tag);
            PopulateSubSpecies(_tag);
            PopulateSpeciesClass(_tag);
            PopulateArcheryWeaponCodes(_tag);

            MaxPoints = 15;

            // -1 is the starting points value and the value the "broken" handlers reset to. Each
            // assignment goes through a setter that calls UpdateHasGMUS, so construction sends
            // several validation messages.
            LeftAntlerPoints = -1;
            RightAntlerPoints = -1;

            TurkeyBeardInches = 0;

            UpdateHasGMUS();
            // Runs last, after all lists and defaults are set, and computes every date-based flag
            // and label once.
            CalculateRules();
        }

        #region CONTROLS 

        /// <summary>
        /// Both flags are false when no kill unit is selected or their list (GMUList for draw hunts,
        /// OTCGMUList for the others) is empty. Every call also asks listeners to revalidate the
        /// questionnaire, so any change that reaches here triggers validation.
        /// </summary>
        public void UpdateHasGMUS()
        {
            // Example: a draw-hunt tag with three GMUs and a selected kill unit gives
            // HasSelectedKillUnit true. On a non-draw tag GMUList is empty, so only
            // OtcHasSelectedKillUnit can become true.
            HasSelectedKillUnit = SelectedKillUnit == null ? false :
                                  GMUList.Count > 0;

            OtcHasSelectedKillUnit = SelectedKillUnit == null ? false :
                                     OTCGMUList.Count > 0;

            // App.CustomerApi is the sender, so subscribers must subscribe with that sender's type
            // to receive the message.
            MessagingCenter.Send(App.CustomerApi, "ValidateQuestionnaire");
        }

        public void HandleLeftAntlerAnswerNo()
        {
            // The antler handlers change CurrentTagDetails rather than this. The constructor makes
            // these the same object.
            CurrentTagDetails.LeftAntlerBrokenRadio = MagicValues.RADIO_VALUE_ONE;
            CurrentTagDetails.IsLeftAntlerBroken = false;
            MessagingCenter.Send(App.CustomerApi, "ValidateQuestionnaire");
        }

        public void HandleLeftAntlerAnswerYes()
        {
            CurrentTagDetails.LeftAntlerBrokenRadio = MagicValues.RADIO_VALUE_TWO;
            CurrentTagDetails.IsLeftAntlerBroken = true;

            // Setting LeftAntlerPoints goes through its setter, which already calls UpdateHasGMUS.
            // This path therefore requests validation once from the setter and once below.
            if (CurrentTagDetails.IsLeftAntlerBroken)
            {
                CurrentTagDetails.LeftAntlerPoints = -1;
            }

            MessagingCenter.Send(App.CustomerApi, "ValidateQuestionnaire");
        }

        internal void HandleRightAnswerNo()
        {
            CurrentTagDetails.RightAntlerBrokenRadio = MagicValues.RADIO_VALUE_ONE;
            CurrentTagDetails.IsRightAntlerBroken = false;
            MessagingCenter.Send(App.CustomerApi, "ValidateQuestionnaire");
        }

        internal void HandleRightAnswerYes()
        {
            CurrentTagDetails.RightAntlerBrokenRadio = MagicValues.RADIO_VALUE_TWO;
            CurrentTagDetails.IsRightAntlerBroken = true;

            if (CurrentTagDetails.IsRightAntlerBroken)
            {
                // The reset to -1 also goes through the points setter, so validation is requested
                // here and again on the next line.
                CurrentTagDetails.RightAntlerPoints = -1;
            }
            MessagingCenter.Send(App.CustomerApi, "ValidateQuestionnaire");
        }

        #endregion CONTROLS

        #region LIST MANAGEMENT 

        /// <summary>
        /// A null argument is ignored. The collection does not check for duplicates, so adding the
        /// same instance twice lists it twice.
        /// </summary>
        public void AddGMUToList(GMUDetailsViewModel gmuDetails)
        {
            if (gmuDetails != null)
            {
                GMUList.Add(gmuDetails);
                UpdateHasGMUS();
            }
        }

        public void RemoveGMUFromList(GMUDetailsViewModel gmuDetails)
        {
            if (gmuDetails != null)
            {
                // Remove returns false for an item that isn't in the list, but the kill-unit and
                // days reset below still run on it.
                GMUList.Remove(gmuDetails);
                // If the removed GMU was the kill unit, clearing SelectedKillUnit runs its setter,
                // which recomputes the flags before the explicit UpdateHasGMUS call below.
                if (gmuDetails.IsKillUnit)
                {
                    SelectedKillUnit = null;
                    gmuDetails.IsKillUnit = false;
                }

                // The day count is cleared so that the instance starts fresh if it is added again.
                gmuDetails.DaysHunted = 0;

                UpdateHasGMUS();
            }
        }

        #endregion LIST MANAGEMENT

        #region DATA BINDINGS - LABELS AND VISIBILITY 

        #region DATE BINDINGS 
        /// <summary>
        /// This label and the boolean flags that follow are written only by CalculateRules.
        /// </summary>
        private string _legalDates;
        public string LegalDates
        {
            get => _legalDates;
            set => SetProperty(ref _legalDates, value);
        }

        private bool _canNonTagQuestionBeAnswered;
        public bool CanNonTagQuestionBeAnswered
        {
            get => _canNonTagQuestionBeAnswered;
            set => SetProperty(ref _canNonTagQuestionBeAnswered, value);
        }


        private bool _HuntNotYetOpen;
        public bool HuntNotYetOpen
        {
            get => _HuntNotYetOpen;
            set => SetProperty(ref _HuntNotYetOpen, value);
        }

        private bool _isTagValid;
        public bool IsTagValid
        {
            get => _isTagValid;
            set => SetProperty(ref _isTagValid, value);
        }

        private bool _tagHasExpired;
        public bool TagHasExpired
        {
            get => _tagHasExpired;
            set => SetProperty(ref _tagHasExpired, value);
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        private bool _isAppliedAndBeforeExpiration;
        public bool IsAppliedAndBeforeExpiration
        {
            get => _isAppliedAndBeforeExpiration;
            set => SetProperty(ref _isAppliedAndBeforeExpiration, value);
        }

        #endregion DATA BINDINGS - DATES

        #region RED FONT ALERTS for Species and Gender 

        private string _speciesLowercase;

        /// <summary>
        /// Returns an empty string both when there is no tag and when its Species is null. ToLower
        /// uses the current culture.
        /// </summary>
        private string GetSpeciesLowercase()
        {
            if (_tag == null)
                return string.Empty;


            var speciesLowercase = _tag.Species?.ToLower();
            return speciesLowercase ?? "";
        }

        public string SpeciesLowercase
        {
            get => _speciesLowercase;
            set => SetProperty(ref _speciesLowercase, value);
        }

        #endregion RED FONT ALERTS for Species and Gender

        #region MAX POINTS for ANTLERS
        private int _maxPoints;
        public int MaxPoints
        {
            get => _maxPoints;
            set => SetProperty(ref _maxPoints, value);
        }
        #endregion MAX POINTS

        #region DID THE HUNT BINDINGS 

        private string _didHunt;
        public string DidHunt
        {
            get { return _didHunt; }
            set
            {
                // ShowHuntHunts is set before the answer is stored, so it is true only when the
                // answer equals RADIO_VALUE_ONE. Any other value, including null, gives false.
                ShowHuntHunts = (value == MagicValues.RADIO_VALUE_ONE);
                SetProperty(ref _didHunt, value);
            }
        }

        private bool _showHuntHunts;
        public bool ShowHuntHunts
        {
            get { return _showHuntHunts; }
            set { SetProperty(ref _showHuntHunts, value); }
        }

        #endregion BINDINGS FORM Controls

        #region TURKEY

        private bool _didObserveTurkey;
        public bool DidObserveTurkey
        {
            get => _didObserveTurkey;
            set => SetProperty(ref _didObserveTurkey, value);
        }

        private string _didObserverTurkeyRadio;
        public string DidObserveTurkeyRadio
        {
            get => _didObserverTurkeyRadio;
            set => SetProperty(ref _didObserverTurkeyRadio, value);
        }

        private string _didObserverTurkeyRadioReadable;
        public string DidObserveTurkeyRadioReadable
        {
            get => _didObserverTurkeyRadioReadable;
            set => SetProperty(ref _didObserverTurkeyRadioReadable, value);
        }



        #endregion TURKEY

        #region DEER

        private string _didShootWoundedAnimal;
        public string DidShootWoundedAnimal
        {
            get => _didShootWoundedAnimal;
            set
            {
                SetProperty(ref _didShootWoundedAnimal, value);
            }
        }

        private GMUDetailsViewModel _selectedKillUnit;
        public GMUDetailsViewModel SelectedKillUnit
        {
            get => _selectedKillUnit;
            set
            {
                // The value is stored first because UpdateHasGMUS reads SelectedKillUnit.
                // Selecting null makes both kill-unit flags false.
                SetProperty(ref _selectedKillUnit, value);
                UpdateHasGMUS();
            }
        }

        private bool _hasSelectedKillUnit;
        public bool HasSelectedKillUnit
        {
            get => _hasSelectedKillUnit;
            set => SetProperty(ref _hasSelectedKillUnit, value);
        }

        private bool _otcHasGMUS;
        public bool OtcHasSelectedKillUnit
        {
            get => _otcHasGMUS;
            set => SetProperty(ref _otcHasGMUS, value);
        }

        private bool _isAntlered;
        public bool IsAntlered
        {
            get => _isAntlered;
            set => SetProperty(ref _isAntlered, value);
        }

        private string _leftAntlerBrokenRadio;
        public string LeftAntlerBrokenRadio
        {
            get => _leftAntlerBrokenRadio;
            set => SetProperty(ref _leftAntlerBrokenRadio, value);

        }
        private string _rightAntlerBrokenRadio;
        public string RightAntlerBrokenRadio
        {
            get => _rightAntlerBrokenRadio;
            set => SetProperty(ref _rightAntlerBrokenRadio, value);
        }

        private int _leftAntlerPoints;
        public int LeftAntlerPoints
        {
            get => _leftAntlerPoints;
            set
            {
                // Each points change requests questionnaire validation through UpdateHasGMUS, even
                // when the kill-unit flags don't change.
                SetProperty(ref _leftAntlerPoints, value);
                UpdateHasGMUS();
            }
        }

        private int _rightAntlerPoints;
        public int RightAntlerPoints
        {
            get => _rightAntlerPoints;
            set
            {
                SetProperty(ref _rightAntlerPoints, value);
                UpdateHasGMUS();
            }
        }

        private bool _leftAntlerBroken;
        public bool IsLeftAntlerBroken
        {
            get { return _leftAntlerBroken; }
            set
            {
                SetProperty(ref _leftAntlerBroken, value);
            }
        }

        private bool _rightAntlerBroken;
        public bool IsRightAntlerBroken
        {
            get { return _rightAntlerBroken; }
            set
            {
                SetProperty(ref _rightAntlerBroken, value);
            }
        }

        private bool _hideLeftPoints;
        public bool HideLeftPoints
        {
            get { return _hideLeftPoints; }
            set { SetProperty(ref _hideLeftPoints, value); }
        }

        #endregion DEER

        #region TURKEY 

        public string TurkeyDidHaveBeardRadioReadable
        {
            // The getter ignores the stored backing field and derives its text from
            // TurkeyDidHaveBeard: false gives AppResources.No and true gives AppResources.Yes.
            get
            {
                //Used for email translation so that we can call AppResource values in GARLEREX.HuntTag.ViewModels
                return TurkeyDidHaveBeard == false ?
                    AppResources.No :
                    AppResources.Yes;
            }
            set
            {
                SetProperty(ref _turkeyDidHaveBeardRadioReadable, value);
            }
        }

        private string _turkeyDidHaveBeardRadioReadable;
        private string _turkeyDidHaveBeardRadio;
        public string TurkeyDidHaveBeardRadio
        {
            get => _turkeyDidHaveBeardRadio;
            set => SetProperty(ref _turkeyDidHaveBeardRadio, value);
        }

        private bool _turkeyDidHaveBeard;
        public bool TurkeyDidHaveBeard
        {
            get => _turkeyDidHaveBeard;
            set => SetProperty(ref _turkeyDidHaveBeard, value);
        }

        private int _turkeyBeardInches;
        public int TurkeyBeardInches
        {
            get => _turkeyBeardInches;
            set => SetProperty(ref _turkeyBeardInches, value);
        }

        #endregion TURKEY

        #region CALCULATED FIELDS 

        /// <summary>
        /// Confirm that tag has been applied/questionnaire has been answered,
        /// and todays date falls between legal hunt dates. 
        /// </summary>
        private bool GetIsAppliedAndBeforeExpiration()
        {
            // This is the complement of the other date rules: it applies only once the tag is
            // applied or the questionnaire is answered.
            if (_tag == null || CurrentTagResponse == null || !CurrentTagResponse.IsTagAppliedOrQuestionnaireAnswered)
            {
                return false;
            }

            // Only the date parts are compared and both bounds are inclusive. A tag applied on its
            // end date still yields true, and one applied a day after the end date yields false.
            return (App.CurrentDate.Date.CompareTo(_tag.LegalHunt1StartDate.Date) >= 0 &&
                    App.CurrentDate.Date.CompareTo(_tag.LegalHunt1EndDate.Date) <= 0);
        }


        /// <summary>
        /// For all tags show [Expiry Date| Legal Hunt Dates].
        /// </summary>
        /// <returns></returns>
        private string GetLegalDates()
        {
            if (_tag != null)
            {
                // Draw hunts show the legal range as "start to end". Other tags show the
                // OtcExpires resource label followed by the end date. Both use the current
                // culture's short date format.
                if (_tag.IsDrawHunt)
                {
                    return _tag == null
                        ? string.Empty
                        : _tag.LegalHunt1StartDate.ToShortDateString() + " to " + _tag.LegalHunt1EndDate.ToShortDateString();
                }
                return _tag == null
                    ? string.Empty
                    : AppResources.OtcExpires + ": " + _tag.LegalHunt1EndDate.ToShortDateString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Confirm that tag has NOT been applied/ or has not been answered,
        /// and todays date falls between legal hunt dates. 
        /// </summary>
        private bool GetIsTagValid()
        {
            // True only while the tag is unapplied and today falls within the inclusive start and
            // end dates. A null tag or null response gives false.
            return !(_tag == null || CurrentTagResponse == null || CurrentTagResponse.IsTagAppliedOrQuestionnaireAnswered)
                   && (App.CurrentDate.Date.CompareTo(_tag.LegalHunt1StartDate.Date) >= 0 && //TodaysDate >= _tag.LegalHunt1StartDate  then tag is active
                       App.CurrentDate.Date.CompareTo(_tag.LegalHunt1EndDate.Date) <= 0); //TodaysDate <= _tag.LegalHunt1EndDate   then tag is active
        }

        private bool GetHuntNotYetOpen()
        {
            // True when the tag is unapplied and today is strictly before the start date. On the
            // start date itself it becomes false and IsTagValid becomes true.
            return !(_tag == null || CurrentTagResponse == null || CurrentTagResponse.IsTagAppliedOrQuestionnaireAnswered) 
                   && App.CurrentDate.Date.CompareTo(_tag.LegalHunt1StartDate.Date) < 0;
        }

        private bool GetCanNonTagQuestionBeAnswered()
        {
            // There is no upper bound, so this stays true after the end date. Example: one day
            // past the end date it is true, together with TagHasExpired, while IsTagValid is
            // false.
            return !(_tag == null || CurrentTagResponse == null || CurrentTagResponse.IsTagAppliedOrQuestionnaireAnswered)
                   && App.CurrentDate.Date.CompareTo(_tag.LegalHunt1StartDate.Date) >= 0; //TodaysDate >= _tag.LegalHunt1StartDate  then tag is active
        }

        /// <summary>
        /// For an unapplied tag the three date states don't overlap in HuntNotYetOpen, IsTagValid
        /// and TagHasExpired. With a null CurrentTagResponse every flag here is false, and only
        /// LegalDates and SpeciesLowercase carry values.
        /// </summary>
        private void CalculateRules()
        {
            SpeciesLowercase = GetSpeciesLowercase();
            IsEnabled = GetIsEnabled();
            TagHasExpired = GetHasTagExpired();
            IsTagValid = GetIsTagValid();
            IsAppliedAndBeforeExpiration = GetIsAppliedAndBeforeExpiration();
            HuntNotYetOpen = GetHuntNotYetOpen();
            CanNonTagQuestionBeAnswered = GetCanNonTagQuestionBeAnswered();
            LegalDates = GetLegalDates();
        }

        private void PopulateGMUS(Tag tag)
        {
            if (tag != null)
            {
                // The tag's GMUs go into exactly one list, chosen by IsDrawHunt. The other list
                // keeps whatever it held before.
                if (tag.IsDrawHunt)
                {
                    AddGMUSToList(tag, GMUList);
                }
                else
                {
                    AddGMUSToList(tag, OTCGMUList);
                }
            }
            UpdateHasGMUS();
        }

        private bool GetIsEnabled()
        {
            // The form is editable only while a response exists and the tag has not been applied
            // or answered. This does not depend on the tag's dates.
            return (CurrentTagResponse != null &&
                    !CurrentTagResponse.IsTagAppliedOrQuestionnaireAnswered);
        }

        private void AddGMUSToList(Tag tag, ObservableCollection<GMUDetailsViewModel> gmuDetailsList)
        {
            // Clearing first makes repeated calls rebuild the list instead of appending to it. A
            // null tag leaves the list empty.
            gmuDetailsList.Clear();

            if (tag != null)
                foreach (GMU g in tag.GMUS)
                {
                    // Each child receives the tag details instance registered in the constructor,
                    // the tag and its own GMU.
                    gmuDetailsList.Add(new GMUDetailsViewModel(CurrentTagDetails, tag, g));
                }
        }

        private void PopulateSubSpecies(Tag tag)
        {
            // The same clear-then-rebuild pattern as AddGMUSToList: a null tag leaves the list
            // empty, and each item wraps the tag with one of its entries.
            _subSpeciesList.Clear();

            if (tag != null)
                foreach (SubSpecies subSpecies in tag.SubSpecies)
                {
                    _subSpeciesList.Add(new SubSpeciesDetailsViewModel(tag, subSpecies));
                }
        }

        private void PopulateArcheryWeaponCodes(Tag tag)
        {
            _archeryWeaponList.Clear();

            if (tag != null)
                foreach (OTCArcheryWeaponCode cw in tag.OTCArcheryWeaponCodes)
                {
                    _archeryWeaponList.Add(new ArcheryWeaponViewModel(tag, cw));
                }
        }

        private void PopulateSpeciesClass(Tag tag)
        {
            _speciesClassDetailList.Clear();

            if (tag != null)
                foreach (SpeciesClass speciesClass in tag?.SpeciesClass)
                {
                    _speciesClassDetailList.Add(new SpeciesClassDetailViewModel(tag, speciesClass));
                }
        }


        /// <summary>
        /// This uses a strict comparison, so on the end date itself the tag is not expired. It
        /// becomes expired from the following day, and only while it remains unapplied.
        /// </summary>
        private bool GetHasTagExpired()
        {
            return _tag != null &&
                   CurrentTagResponse != null &&
                   !CurrentTagResponse.IsTagAppliedOrQuestionnaireAnswered &&
                   App.CurrentDate.Date.CompareTo(_tag.LegalHunt1EndDate.Date) > 0; // TodaysDate > _tag.LegalHunt1EndDate
        }

        #endregion CALCULATED FIELDS 
    }
}
#endregion DATA BINDINGS - LABELS AND VISIBILITY 
