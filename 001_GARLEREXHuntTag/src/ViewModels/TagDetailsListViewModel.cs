/*
 * Turns one hunt tag and its optional response into the true/false flags and display strings that
 * drive one entry in a tag list. The constructor stores both and runs CalculateRules.
 * CalculateRules works out each rule once, in a fixed order, from App.CurrentDate, the tag's one
 * or two legal hunt windows and the response, and some later rules read properties set earlier.
 * Every date check compares calendar dates only and counts both ends of a window as inside it. The
 * results do not change on their own when the date or the response changes, so CalculateRules must
 * be called again.
 */
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using Serilog;
using System;

namespace GARLEREX.HuntTag.ViewModels
{
    public class TagDetailsListViewModel : CustomerBaseViewModel
    {
        /// <summary>
        /// Set only in the constructor. Most rules start with TagValid, but GetIsVisible and
        /// GetPermitHuntNumber read it directly, so CalculateRules needs a non-null tag.
        /// </summary>
        private Tag _tag;
        private readonly TagResponse _tagResponse;

        public Tag Tag
        {
            get { return _tag; }
        }

        /// <summary>
        /// The response may be null, and every questionnaire and animal check then treats it as not
        /// answered and not tagged. _tagResponse is assigned before CalculateRules because most
        /// rules read it.
        /// </summary>
        public TagDetailsListViewModel(Tag tag, TagResponse tagResponse)
        {
            _tag = tag;
            // Runs before CalculateRules, so the rules see the tag in whatever state this call
            // leaves it.
            TestingHelper.AddSecondHuntIfRequired(tag);
            _tagResponse = tagResponse;

            CalculateRules();
        }

        /// <summary>
        /// Puts window 2 one week after the end of window 1 and makes it last one week. For
        /// example, window 1 ending on the 10th gives window 2 from the 17th to the 24th. AddDays
        /// keeps the time of day, but the checks use .Date only.
        /// </summary>
        private void TestSecondHunt(Tag tag)
        {
            var secondHuntStart = tag.LegalHunt1EndDate.AddDays(7);
            var secondHuntEnd = secondHuntStart.AddDays(7);

            tag.LegalHunt2StartDate = secondHuntStart;
            tag.LegalHunt2EndDate = secondHuntEnd;
        }

        /// <summary>
        /// Properties set at the top are read by rules further down. CanTagAnimal must come before
        /// TagIsValid and IsAppliedAndBeforeExpiration. Every flag read by GetSortOrder must come
        /// before SortOrder.
        /// </summary>
        public void CalculateRules()
        {
            SpeciesLowercase = GetSpeciesLowercase();
            IsVisible = GetIsVisible();
            IsEnabled = GetIsEnabled();
            TagHasExpired = GetHasTagExpired();
            CanTagAnimal = GetCanTagAnimal();
            // Must follow TagHasExpired and CanTagAnimal, since GetTagIsValid reads both.
            TagIsValid = GetTagIsValid();
            ShowTagMyAnimalButton = GetShowTagMyAnimal();
            ShowTransportationButton = GetShowTransportation();
            ShowTagValidationCodes = GetShowTagValidationCode();
            ShowTransportationCodes = GetShowTransportationCodes();
            ShowSecondTransportationCode = GetShowSecondTransportationCode();
            ShowQuestionnaireButton = GetShowQuestionnaireButton();
            IsAppliedAndBeforeExpiration = GetIsAppliedAndBeforeExpiration();
            HuntNotYetOpen = GetHuntNotYetOpen();
            CanNonTagQuestionBeAnswered = GetCanNonTagQuestionBeAnswered();
            HuntNumberPermitNumber = _tag.GetPermitHuntNumber();
            LegalDates = GetLegalDates();
            // Must stay last, because GetSortOrder ranks by six properties set above it.
            SortOrder = GetSortOrder();
        }

        //Certain rules
        private bool _tagIsValid;
        private string _legalDates;
        private bool _canNonTagQuestionBeAnswered;
        private bool _showTagMyAnimalButton;
        private bool _huntNotYetOpen;
        private bool _canTagAnimal;
        private bool _tagHasExpired;
        private bool _isEnabled;
        private bool _isVisible;
        private bool _showTagValidationCodes;
        private bool _showTransportationCodes;
        private bool _showSecondTransportationCode;
        private bool _showTransportationButton;
        private bool _showQuestionnaireButton;
        private bool _isAppliedAndBeforeExpiration;

        public bool TagIsValid
        {
            get { return _tagIsValid; }
            set
            {
                SetProperty(ref _tagIsValid, value);
            }
        }
        /// <summary>
        /// Valid here only means non-null; the tag's contents are not checked.
        /// </summary>
        public bool TagValid(Tag tag) { return tag != null; }
        /// <summary>
        /// The exact opposite of QuestionnaireAnswered. A missing response counts as not answered.
        /// </summary>
        public bool QuestionnaireNotAnswered(TagResponse tagResponse) { return tagResponse == null || !tagResponse.IsTagAppliedOrQuestionnaireAnswered; }
        public bool QuestionnaireAnswered(TagResponse tagResponse) { return tagResponse != null && tagResponse.IsTagAppliedOrQuestionnaireAnswered; }

        /// <summary>
        /// Same test as the overload, applied to the stored response.
        /// </summary>
        public bool QuestionnaireAnswered() { return _tagResponse != null && _tagResponse.IsTagAppliedOrQuestionnaireAnswered; }
        /// <summary>
        /// True when today falls on or between the start and end dates of window 1, or of window 2.
        /// For example, with window 1 from the 1st to the 7th and window 2 from the 15th to the
        /// 20th, the 7th and the 15th give true and the 10th gives false.
        /// </summary>
        public bool CurrentDateWithinLegalDates(Tag tag)
        {
            if (TagValid(tag))
            {
                if (App.CurrentDate.Date.CompareTo(tag.LegalHunt1StartDate.Date) >= 0)
                {
                    if (App.CurrentDate.Date.CompareTo(tag.LegalHunt1EndDate.Date) <= 0)
                    {
                        return true;
                    }
                }
            }

            // Window 2 counts only when it has both a start and an end; a window 2 with only a
            // start is never inside.
            if (tag.LegalHunt2StartDate.HasValue)
            {
                if (tag.LegalHunt2EndDate.HasValue)
                {
                    if (App.CurrentDate.Date.CompareTo(tag.LegalHunt2StartDate.Value.Date) >= 0)
                    {
                        if (App.CurrentDate.Date.CompareTo(tag.LegalHunt2EndDate.Value.Date) <= 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// True from the day after the last legal day; like the other checks it compares dates
        /// only.
        /// </summary>
        public bool CurrentDatePastHuntEnd(Tag tag) 
        { 
            // This is the end of window 2 when that end is set, otherwise the end of window 1.
            // With window 2 ending on the 20th, the 20th gives false and the 21st gives true.
            var huntEndDate = GetLegalHuntEndDate(tag);

            if (TagValid(tag))
            {
                return App.CurrentDate.Date.CompareTo(huntEndDate) > 0;
            }
 
            return false;
        }

        /// <summary>
        /// True before window 1 opens; once window 1 has started, the answer follows only whether
        /// window 2 has not started yet, and inside window 1 it is false. Example: window 1 from
        /// the 1st to the 7th, window 2 from the 15th, today the 10th gives true.
        /// </summary>
        public bool CurrentDateBeforeHuntStart(Tag tag)
        {
            if (TagValid(tag))
            {
                if (App.CurrentDate.Date.CompareTo(tag.LegalHunt1StartDate.Date) < 0)
                {
                    return true;
                }
            }

            // Reached when today is on or after the start of window 1. The window 2 start is then
            // enough, even with no window 2 end. For example, window 2 starting on the 15th with
            // no end, and today the 16th, gives false.
            if (tag.LegalHunt2StartDate.HasValue && !CurrentDateWithinLegalDates(tag))
            {
                return App.CurrentDate.Date.CompareTo(tag.LegalHunt2StartDate.Value.Date) < 0;
            }

            return false;
        }

        /// <summary>
        /// True once the start of window 1 is reached. The window 2 start is checked only when
        /// today is still before window 1, and the result is false for a null tag. For example,
        /// window 1 starting on the 10th and today the 5th gives false, unless window 2 starts on
        /// or before the 5th.
        /// </summary>
        public bool CurrentDateWithinHuntStart(Tag tag)
        {
            if (TagValid(tag))
            {
                if (App.CurrentDate.Date.CompareTo(tag.LegalHunt1StartDate.Date) >= 0)
                {
                    return true;
                }
                else
                {
                    if (tag.LegalHunt2StartDate.HasValue)
                    {
                        return App.CurrentDate.Date.CompareTo(tag.LegalHunt2StartDate.Value.Date) >= 0;
                    }
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// True up to and including the last day of window 1. After that, the window 2 end decides.
        /// For example, window 1 ending on the 7th and window 2 ending on the 20th: the 10th gives
        /// true and the 21st gives false.
        /// </summary>
        public bool CurrentDateWithinHuntEnd(Tag tag)
        {
            if (TagValid(tag))
            {
                if (App.CurrentDate.Date.CompareTo(tag.LegalHunt1EndDate.Date) <= 0)
                {
                    return true;
                }
                else
                {
                    if (tag.LegalHunt2EndDate.HasValue)
                    {
                        return App.CurrentDate.Date.CompareTo(tag.LegalHunt2EndDate.Value.Date) <= 0;
                    }
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Extends the last legal day by the configured number of days, and the final day is
        /// included. For example, a hunt ending on the 20th with 5 days stays valid through the
        /// 25th, and with 0 days only through the 20th. Callers check TagValid first, because
        /// GetLegalHuntEndDate reads the tag directly.
        /// </summary>
        public bool TagValidForDaysAfterHuntEnds(Tag tag)
        {
            var huntEndDate = GetLegalHuntEndDate(tag);
            var huntEndDatePlusValidationDays = huntEndDate.AddDays(Startup.AppOptions.TagValidForDaysAfterHuntEnds);

            return App.CurrentDate.Date.CompareTo(huntEndDatePlusValidationDays) <= 0;
        }

        public bool CanNonTagQuestionBeAnswered
        {
            get { return _canNonTagQuestionBeAnswered; }
            set
            {
                SetProperty(ref _canNonTagQuestionBeAnswered, value);
            }
        }

        public bool ShowTagMyAnimalButton
        {
            get { return _showTagMyAnimalButton; }
            set
            {
                SetProperty(ref _showTagMyAnimalButton, value);
            }
        }

        public bool HuntNotYetOpen
        {
            get { return _huntNotYetOpen; }
            set
            {
                SetProperty(ref _huntNotYetOpen, value);
            }
        }

        public bool CanTagAnimal
        {
            get { return _canTagAnimal; }
            set
            {
                SetProperty(ref _canTagAnimal, value);
            }
        }

        public bool TagHasExpired
        {
            get { return _tagHasExpired; }
            set
            {
                SetProperty(ref _tagHasExpired, value);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        public bool ShowTagValidationCodes
        {
            get { return _showTagValidationCodes; }
            set
            {
                SetProperty(ref _showTagValidationCodes, value);
            }
        }

        public bool ShowTransportationCodes
        {
            get { return _showTransportationCodes; }
            set
            {
                SetProperty(ref _showTransportationCodes, value);
            }
        }

        public bool ShowSecondTransportationCode
        {
            get { return _showSecondTransportationCode; }
            set
            {
                SetProperty(ref _showSecondTransportationCode, value);
            }
        }

        public bool ShowTransportationButton
        {
            get { return _showTransportationButton; }
            set
            {
                SetProperty(ref _showTransportationButton, value);
            }
        }

        public bool ShowQuestionnaireButton
        {
            get { return _showQuestionnaireButton; }
            set
            {
                SetProperty(ref _showQuestionnaireButton, value);
            }
        }

        public bool IsAppliedAndBeforeExpiration
        {
            get { return _isAppliedAndBeforeExpiration; }
            set
            {
                SetProperty(ref _isAppliedAndBeforeExpiration, value);
            }
        }

        //Display info
        private string _speciesLowercase;
        private int _sortOrder;
        private int _maxPoints;
        private string _didHunt;
        private string _didShootWoundedAnimal;

        public string GetSpeciesLowercase()
        {
            return _tag?.Species?.ToLower() ?? string.Empty;
        }

        public string SpeciesLowercase
        {
            get { return _speciesLowercase; }
            set
            {
                SetProperty(ref _speciesLowercase, value);
            }
        }

        public int SortOrder
        {
            get { return _sortOrder; }
            set
            {
                SetProperty(ref _sortOrder, value);
            }
        }

        public int MaxPoints
        {
            get { return _maxPoints; }
            set
            {
                SetProperty(ref _maxPoints, value);
            }
        }

        public string DidHunt
        {
            get { return _didHunt; }
            set
            {
                SetProperty(ref _didHunt, value);
            }
        }

        public string DidShootWoundedAnimal
        {
            get { return _didShootWoundedAnimal; }
            set
            {
                SetProperty(ref _didShootWoundedAnimal, value);
            }
        }

        private string _legalHuntStartDateLabel;
        public string LegalHuntStartDateLabel
        {
            get { return _legalHuntStartDateLabel; }
            set
            {
                SetProperty(ref _legalHuntStartDateLabel, value);
            }
        }

        private string _purchaseDateLabel;
        public string PurchaseDateLabel
        {
            get { return _purchaseDateLabel; }
            set
            {
                SetProperty(ref _purchaseDateLabel, value);
            }
        }

        private string _permitNumberLabel;
        public string PermitNumberLabel
        {
            get { return _permitNumberLabel; }
            set
            {
                SetProperty(ref _permitNumberLabel, value);
            }
        }

        private string _huntNumberPermitNumber;
        public string HuntNumberPermitNumber
        {
            get { return _huntNumberPermitNumber; }
            set
            {
                SetProperty(ref _huntNumberPermitNumber, value);
            }
        }

        private string _legalSpeciesLabel;
        public string LegalSpeciesLabel
        {
            get { return _legalSpeciesLabel; }
            set
            {
                SetProperty(ref _legalSpeciesLabel, value);
            }
        }

        private string _validationNumberLabel;
        public string ValidationNumberLabel
        {
            // The stored value is a composite format string. Each read fills its {0} placeholder
            // with the tag's validation code, so a stored "No. {0}" with code 42 reads back as
            // "No. 42". The two transportation labels below work the same way, using the carcass
            // and head codes.
            get { return string.Format(_validationNumberLabel, _tag.TagValidationCode); }
            set
            {
                SetProperty(ref _validationNumberLabel, value);
            }
        }

        private string _transportationNumberPrimaryPermitLabel;
        public string TransportationNumberPrimaryPermitLabel
        {
            get { return string.Format(_transportationNumberPrimaryPermitLabel, _tag.CarcassTransportationValidationCode); }
            set
            {
                SetProperty(ref _transportationNumberPrimaryPermitLabel, value);
            }
        }

        private string _transportationNumberSecondaryPermitLabel;
        public string TransportationNumberSecondaryPermitLabel
        {
            get { return string.Format(_transportationNumberSecondaryPermitLabel, _tag.HeadTransportationValidationCode); }
            set
            {
                SetProperty(ref _transportationNumberSecondaryPermitLabel, value);
            }
        }

        public string LegalDates
        {
            get { return _legalDates; }
            set
            {
                SetProperty(ref _legalDates, value);
            }
        }

        //Button text
        private string _tagMyAnimalButton;
        public string TagMyAnimalButton
        {
            get { return _tagMyAnimalButton; }
            set
            {
                SetProperty(ref _tagMyAnimalButton, value);
            }
        }

        private string _questionnaireButton;
        public string QuestionnaireButton
        {
            get { return _questionnaireButton; }
            set
            {
                SetProperty(ref _questionnaireButton, value);
            }
        }

        private string _expiredTagLabel;
        public string ExpiredTagLabel
        {
            get { return _expiredTagLabel; }
            set
            {
                SetProperty(ref _expiredTagLabel, value);
            }
        }

        private string _transportationButtonText;
        public string TransportationButtonText
        {
            get { return _transportationButtonText; }
            set
            {
                SetProperty(ref _transportationButtonText, value);
            }
        }

        /// <summary>
        /// Three cases give true: the animal can still be tagged, unless this is a one-window hunt
        /// whose questionnaire is already answered inside the window; the tag has expired; or the
        /// hunt is not open yet.
        /// </summary>
        private bool GetTagIsValid()
        {
            if (CanTagAnimal && !IsQuestionnaireAnsweredForSingleHunt())
            {
                return true;
            }

            if (TagHasExpired)
            {
                return true;
            }

            // Calls the method rather than the HuntNotYetOpen property, because CalculateRules
            // sets that property later, and it would still hold the value from the previous run.
            if (GetHuntNotYetOpen())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A single-window hunt is one without a window 2 start. A null tag gives false.
        /// </summary>
        private bool GetIsSingleHunt()
        {
            if (TagValid(_tag))
            {
                return !_tag.LegalHunt2StartDate.HasValue;
            }

            return false;
        }

        /// <summary>
        /// True only when all three hold: today is inside a legal window, there is no window 2, and
        /// the response marks the tag applied or the questionnaire answered.
        /// </summary>
        private bool IsQuestionnaireAnsweredForSingleHunt()
        {
            return CurrentDateWithinLegalDates(_tag) && GetIsSingleHunt() && QuestionnaireAnswered(_tagResponse);
        }

        /// <summary>
        /// A tag is disabled only when its questionnaire is answered and the validation code is
        /// hidden. That is when no animal was tagged, or when the days after the hunt end have
        /// passed.
        /// </summary>
        private bool GetIsEnabled()
        {
            if (QuestionnaireNotAnswered(_tagResponse))
            {
                return true;
            }

            // Calls the method directly, so the result does not depend on where
            // ShowTagValidationCodes is set in CalculateRules.
            if (GetShowTagValidationCode())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A deleted tag is hidden, whatever the other rules give.
        /// </summary>
        private bool GetIsVisible()
        {
            return !_tag.IsDeleted;
        }

        /// <summary>
        /// Gives the same result as GetShowTagMyAnimal, because the checks are identical and only
        /// their order differs. A change to one does not carry over to the other.
        /// </summary>
        private bool GetShowQuestionnaireButton()
        {
            if (TagValid(_tag))
            {
                if (CurrentDateWithinLegalDates(_tag))
                {
                    if (!DidTagAnimal(_tagResponse))
                    {
                        if (TagNotUsed())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same conditions as GetShowTagValidationCode: an animal was tagged, and today is no later
        /// than the hunt end plus the configured extra days.
        /// </summary>
        private bool GetShowTransportation()
        {
            if (TagValid(_tag))
            {
                if (DidTagAnimal(_tagResponse))
                {
                    if (TagValidForDaysAfterHuntEnds(_tag))
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        private bool GetShowTagValidationCode()
        {
            if (TagValid(_tag))
            {
                if (DidTagAnimal(_tagResponse))
                {
                    if (TagValidForDaysAfterHuntEnds(_tag))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds to the transportation button's conditions the need for at least one transportation
        /// entry in the response.
        /// </summary>
        private bool GetShowTransportationCodes()
        {
            if (TagValid(_tag))
            {
                if (DidTagAnimal(_tagResponse))
                {
                    if (TagValidForDaysAfterHuntEnds(_tag))
                    {
                        if (DidTransport(_tagResponse))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Needs more than one transportation entry. For example, a count of 2 shows the second
        /// code and a count of 1 does not.
        /// </summary>
        private bool GetShowSecondTransportationCode()
        {
            if (TagValid(_tag))
            {
                if (DidTagAnimal(_tagResponse))
                {
                    if (TagValidForDaysAfterHuntEnds(_tag))
                    {
                        if (DidTransportMultiple(_tagResponse))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The tag must be valid, no animal tagged yet, today inside a legal window and the tag not
        /// marked used. Missing any one hides the button.
        /// </summary>
        private bool GetShowTagMyAnimal()
        {
            if (TagValid(_tag))
            {
                if (!DidTagAnimal(_tagResponse))
                {
                    if (CurrentDateWithinLegalDates(_tag))
                    {
                        if (TagNotUsed())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private bool TagNotUsed()
        {
            return !_tag.IsTagUsed;
        }

        /// <summary>
        /// Expired means the questionnaire was never answered, the last legal day has passed and
        /// the tag was never used. An answered or used tag never expires here.
        /// </summary>
        private bool GetHasTagExpired()
        {
            if (TagValid(_tag))
            {
                if (QuestionnaireNotAnswered(_tagResponse))
                {
                    if (CurrentDatePastHuntEnd(_tag))
                    {
                        if (TagNotUsed())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses by the window 2 end alone, so a window 2 end without a start still counts. The
        /// time of day is dropped, so callers compare whole dates.
        /// </summary>
        private static DateTime GetLegalHuntEndDate(Tag tag)
        {
            if (!tag.LegalHunt2EndDate.HasValue)
                return tag.LegalHunt1EndDate.Date;

            return tag.LegalHunt2EndDate.Value.Date;
        }

        /// <summary>
        /// Null tags give an empty string. Draw hunts list their windows, and other tags show only
        /// the label followed by the window 1 end.
        /// </summary>
        private string GetLegalDates()
        {
            if (_tag != null)
            {
                if (_tag.IsDrawHunt)
                {
                    string legalDates;

                    // The two-line format is chosen by the window 2 end, but it reads the window 2
                    // start with .Value. So for draw hunts both must be set together.
                    if (_tag.LegalHunt2EndDate.HasValue)
                    {
                        legalDates = FormatMultipleHuntDates();
                    }
                    else
                    {
                        legalDates = FormatSingleHuntDates();
                    }

                    return legalDates;
                }
                else
                {
                    if (_tag == null) return string.Empty;

                    // ToShortDateString follows the current culture, so the date text depends on
                    // the device's settings.
                    return AppResources.OtcExpires + ": " + _tag.LegalHunt1EndDate.ToShortDateString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds "start to end" for window 1 in short date form, for example "5/1/2024 to
        /// 5/7/2024" under US settings.
        /// </summary>
        private string FormatSingleHuntDates()
        {
            if (_tag == null) return string.Empty;

            return _tag.LegalHunt1StartDate.ToShortDateString() +
                    " to " +
                    _tag.LegalHunt1EndDate.ToShortDateString(); ;
        }

        private string FormatMultipleHuntDates()
        {
            if (_tag == null) return string.Empty;

            return _tag.LegalHunt1StartDate.ToShortDateString()
                    + " to "
                    + _tag.LegalHunt1EndDate.ToShortDateString()
                    + Environment.NewLine
                    + _tag.LegalHunt2StartDate.Value.ToShortDateString()
                    + " to "
                    + _tag.LegalHunt2EndDate.Value.ToShortDateString();
        }

        /// <summary>
        /// Unlike the Tag My Animal button, this ignores IsTagUsed. A used tag inside its window
        /// with no tagged animal still gives true.
        /// </summary>
        private bool GetCanTagAnimal()
        {
            if (TagValid(_tag))
            {
                if (CurrentDateWithinLegalDates(_tag))
                {
                    if (!DidTagAnimal(_tagResponse))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Needs an answered questionnaire, so a tag before its window with no response gives false
        /// here. It is then caught by none of the sort ranks 0 to 4.
        /// </summary>
        private bool GetHuntNotYetOpen()
        {
            if (TagValid(_tag))
            {
                if (QuestionnaireAnswered(_tagResponse))
                {
                    if (CurrentDateBeforeHuntStart(_tag))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True while today is inside a legal window and the questionnaire is still unanswered,
        /// including when the response is null.
        /// </summary>
        private bool GetCanNonTagQuestionBeAnswered()
        {
            if (TagValid(_tag))
            {
                if (QuestionnaireNotAnswered(_tagResponse))
                {
                    if (CurrentDateWithinLegalDates(_tag))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when the animal can still be tagged, or when it was tagged and answered and today
        /// is still inside a legal window. Once the window closes, only the second branch could
        /// have held, and it then fails too.
        /// </summary>
        private bool GetIsAppliedAndBeforeExpiration()
        {
            if (TagValid(_tag))
            {
                if (CanTagAnimal || (DidTagAnimal(_tagResponse) && QuestionnaireAnswered(_tagResponse) && CurrentDateWithinLegalDates(_tag)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null response means no animal was tagged.
        /// </summary>
        private bool DidTagAnimal(TagResponse tagResponse)
        {
            return tagResponse != null && tagResponse.DidTagAnimal;
        }

        /// <summary>
        /// A null or empty transportation list counts as no transport, so callers can read Count
        /// safely only after this returns true.
        /// </summary>
        private bool DidTransport(TagResponse tagResponse)
        {
            return tagResponse != null
                   && tagResponse.TransportationInfo != null
                   && tagResponse.TransportationInfo.Count > 0;
        }

        private bool DidTransportMultiple(TagResponse tagResponse)
        {
            return DidTransport(tagResponse) && tagResponse.TransportationInfo.Count > 1;
        }

        /// <summary>
        /// Ranks the entry by the first condition that holds, from 0 to 5. A null tag, or a tag
        /// that matches none of them, gets -1.
        /// </summary>
        private int GetSortOrder()
        {
            var sortOrder = -1;

            if (_tag != null)
            {
                // A used tag always ranks 0, ahead of expiry. Because GetHasTagExpired also needs
                // an unused tag, an expired tag always falls to 1.
                if (IsAppliedAndBeforeExpiration || _tag.IsTagUsed)
                {
                    sortOrder = 0;
                }
                else if (TagHasExpired)
                {
                    sortOrder = 1;
                }
                else if (CanTagAnimal)
                {
                    sortOrder = 2;
                }
                else if (CanNonTagQuestionBeAnswered)
                {
                    sortOrder = 3;
                }
                else if (HuntNotYetOpen)
                {
                    sortOrder = 4;
                }
                else if (!IsEnabled)
                {
                    sortOrder = 5;
                }
            }

            return sortOrder;
        }
    }
}
