/*
 * Drives the page where a hunter either tags an animal or answers a questionnaire for one tag.
 * SetupHuntData loads the tag and its customer, picks the mode and computes which questions are
 * visible, and UpdateKillUnit and UpdateDidHunt recompute those flags as the user answers. A
 * message named after ValidateQuestionnaire runs a chain of checks on the main thread that sets
 * IsValidTagOrQuestionnaire. ReviewPageCommand turns the TagDetailsViewModel into a TagResponse
 * plus a list of GMUHunted rows, saves both through the customer API and opens the review page for
 * the tag. SetupHuntData has to run first, because every other member reads CurrentTagDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using GARLEREX.Library.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using MagicValues = GARLEREX.HuntTag.Helpers.MagicValues;

namespace GARLEREX.HuntTag.ViewModels;

/// <summary>
/// Shell navigation fills TagId and TaggingMode from query parameters of the same names; both
/// arrive as strings and nothing in this class converts them.
/// </summary>
[QueryProperty(nameof(TagId), nameof(TagId))]
[QueryProperty(nameof(TaggingMode), nameof(TaggingMode))]
public class TagItemViewModel : CustomerBaseViewModel
{
    /// <summary>
    /// Set together in SetupHuntData, always as opposites of each other.
    /// </summary>
    bool _isTaggingMode;
    bool _isQuestionnaireMode;

    bool _showTurkeyBeardQuestion;
    bool _showTurkeyQuestion;
    bool _showSpeciesClassList;

    /// <summary>
    /// Result of the last ValidateQuestionnaire run.
    /// </summary>
    bool _isValidTagOrQuestionnaire;
    /// <summary>
    /// Backing field for ShowHuntUnits.
    /// </summary>
    bool _showHuntHunts;

    #region Public Methods and Functions

    /// <summary>
    /// Setup the Hunt Data based on the SelectedTagId and if we are in Tagging mode (i.e. GARLEREX Authenticated and processing actual Tags for Cases)
    /// </summary>
    /// <param name="taggingMode">True, if this is Tagging Mode, otherwise False for Questionnaires</param>
    /// <param name="tagId">The Selected Tag Id to get details about</param>
    public async Task SetupHuntData(bool taggingMode, string tagId)
    {
        // When the tag is not found, nothing below is set up, but the validation subscription
        // further down is still added.
        Tag model = await App.CustomerApi.GetTagAsync(tagId);

        if (model != null)
        {
            // DidShootWoundedAnimal starts as an empty string, which step 3 of
            // ValidateQuestionnaire treats as unanswered, so the form stays invalid until that
            // question is answered unless DidHunt is RADIO_VALUE_TWO.
            CurrentTagDetails = new TagDetailsViewModel(model) { DidShootWoundedAnimal = string.Empty };

            IsTaggingMode = taggingMode;
            IsQuestionnaireMode = !taggingMode;
            // Tagging mode preselects RADIO_VALUE_ONE (saved as "yes" in GetTagResponse);
            // questionnaire mode preselects RADIO_VALUE_TWO, which ValidateQuestionnaire accepts
            // immediately.
            CurrentTagDetails.DidHunt = IsTaggingMode ? MagicValues.RADIO_VALUE_ONE : MagicValues.RADIO_VALUE_TWO;

            // Mode and DidHunt must already be set here because every visibility helper below
            // reads them.
            ShowHuntUnits = GetShowHuntUnits();
            ShowTurkeyQuestion = SetShowTurkeyQuestion();
            ShowTurkeyBeardQuestion = SetShowTurkeyBeardQuestion();
            ShowSpeciesClassList = SetShowSpeciesClassList();

            HuntSeason = FormatHuntSeason();
            AbbreviatedHuntSeason = FormatAbbreviatedHuntSeason();

            // The customer is looked up by the tag's CustomerId so the identification panel shows
            // the tag's owner.
            Customer c = await App.CustomerApi.GetCustomerAsync(CurrentTagDetails.Tag.CustomerId);
            TagCustomerIdentification = new CustomerIdentificationViewModel(c, PopulateAddress(c), model);
        }
        else
        {
            await Task.CompletedTask;
        }

        // Validation sets bindable properties, so the message handler hands the work to the main
        // thread rather than running it on the sender's thread.
        MessagingCenter.Subscribe<ICustomerApi>(this, nameof(ValidateQuestionnaire), async (app) =>
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                ValidateQuestionnaire();
            });
        });
    }
    /// <summary>
    /// A new Command is built on each read of this property. Steps run in order: the response is
    /// saved first, its GMU rows are saved under its Id, then navigation happens; any exception is
    /// logged and swallowed, so a failed save leaves the user on this page.
    /// </summary>
    public ICommand ReviewPageCommand => new Xamarin.Forms.Command<TagDetailsViewModel>(async (TagDetailsViewModel tagDetails) =>
    {
        try
        {
            //1-2. Get the Tag / GMUS Hunted Responses from the TagDetails VM and save them
            (TagResponse Tag, List<GMUHunted> GMUHunted) response = await GetTagResponse(tagDetails);
            CurrentTagResponse = response.Tag;
            CurrentGMUSHunted = response.GMUHunted;

            await App.CustomerApi.SaveTagResponse(CurrentTagResponse);
            // CurrentTagResponse.Id is the tag id, either kept from an existing response or set by
            // SetTagResponseDefaults.
            await App.CustomerApi.SaveTagGMUSHuntag(CurrentTagResponse.Id, CurrentGMUSHunted);

            //3. Navigate to the Hunter Tagging Questionnaire Review Page
            await NavigateToQuestionnaireReview(tagDetails);

        }
        catch (Exception ex)
        {
            App.AppLogger.LogError<TagItemViewModel>(ex, "Error saving and navigating to the review page.");
        }
    });

    /// <summary>
    /// Only a unit flagged IsKillUnit is stored; a null or non-kill unit keeps the previous
    /// selection, but the visibility flags are recomputed either way.
    /// </summary>
    public void UpdateKillUnit(GMUDetailsViewModel killUnit)
    {
        if (killUnit != null && killUnit.IsKillUnit)
        {
            CurrentTagDetails.SelectedKillUnit = killUnit;
        }

        ShowTurkeyQuestion = SetShowTurkeyQuestion();
        ShowTurkeyBeardQuestion = SetShowTurkeyBeardQuestion();
        ShowSpeciesClassList = SetShowSpeciesClassList();
    }
    /// <summary>
    /// Pushes the hunt-units flag into the tag details as well as this view model, then recomputes
    /// the turkey and species flags that all depend on DidHunt.
    /// </summary>
    public void UpdateDidHunt()
    {
        CurrentTagDetails.ShowHuntHunts = GetShowHuntUnits();

        ShowHuntUnits = GetShowHuntUnits();
        ShowTurkeyQuestion = SetShowTurkeyQuestion();
        ShowTurkeyBeardQuestion = SetShowTurkeyBeardQuestion();
        ShowSpeciesClassList = SetShowSpeciesClassList();
    }
    #endregion Public Methods and Functions

    #region Properties

    public bool IsTaggingMode { get => _isTaggingMode; set => SetProperty(ref _isTaggingMode, value); }
    public string TagId { get; set; }
    public string TaggingMode { get; set; }
    public bool IsQuestionnaireMode { get => _isQuestionnaireMode; set => SetProperty(ref _isQuestionnaireMode, value); }

    public bool ShowTurkeyBeardQuestion { get => _showTurkeyBeardQuestion; set => SetProperty(ref _showTurkeyBeardQuestion, value); }
    public bool ShowTurkeyQuestion { get => _showTurkeyQuestion; set => SetProperty(ref _showTurkeyQuestion, value); }
    public bool ShowSpeciesClassList { get => _showSpeciesClassList; set => SetProperty(ref _showSpeciesClassList, value); }

    public bool IsValidTagOrQuestionnaire { get => _isValidTagOrQuestionnaire; set => SetProperty(ref _isValidTagOrQuestionnaire, value); }
    public bool ShowHuntUnits { get => _showHuntHunts; set => SetProperty(ref _showHuntHunts, value); }
    #endregion Properties

    #region Private Methods and Functions
    /// <summary>
    /// Each helper takes the running result; most only check while it is still true, so the first
    /// failure sticks. Example: in tagging mode with a kill unit chosen but no subspecies selected
    /// from a non-empty list, the result turns false and the later checks leave it false.
    /// </summary>
    void ValidateQuestionnaire()
    {
        bool valid = true;

        // Setup Check for no hunter
        if (CurrentTagDetails.DidHunt != null && CurrentTagDetails.DidHunt == MagicValues.RADIO_VALUE_TWO)
        {
            // Answering RADIO_VALUE_TWO to DidHunt is accepted outright, skipping every other
            // check including step 3.
            IsValidTagOrQuestionnaire = valid;
            return;
        }

        // 1. Check if it's valid to save a Tag
        if (IsTaggingMode)
        {
            // 1a. Check KillUnit
            valid = ValidateKillUnit(valid);

            // 1b. Subspecies
            valid = ValidateSubSpecies(valid);

            // 1c. Species Class
            valid = ValidateSpeciesClass(valid);

            // 1d. LeftAntler/RightAntler
            valid = ValidateLeftRightPoints(valid);

            // 1e. Turkey
            valid = ValidateDidObserveTurkey(valid);

            // 1f. Turkey Beard 
            valid = ValidateTurkeyBeard(valid);
        }
        // 2. Check if it's valid to save a Questionnaire
        else
        {
            // ValidateGMUS can only turn this to true when some unit has DaysHunted above 0; the
            // turkey check after it can then turn it back to false.
            valid = false; // Reset valid, we'll look for any Hunt Days other than Zero

            // 2a. Greater than 0 GMU Hunted
            valid = ValidateGMUS(valid);

            // 2b. Turkey Observed? 
            valid = ValidateDidObserveTurkey(valid);
        }

        // 3. Check if Did Hunt or Wounded Animals
        if (CurrentTagDetails.DidHunt != string.Empty && CurrentTagDetails.DidShootWoundedAnimal != string.Empty)
        {
            // Both DidHunt and DidShootWoundedAnimal must differ from the empty string for the
            // computed result to stand; otherwise the form is invalid.
            IsValidTagOrQuestionnaire = valid;
        }
        else
        {
            IsValidTagOrQuestionnaire = false;
        }
    }

    /// <summary>
    /// Returns true if any unit has DaysHunted above 0, otherwise returns the input unchanged.
    /// Example: days 0, 0 and 3 give true.
    /// </summary>
    bool ValidateGMUS(bool valid)
    {
        foreach (GMUDetailsViewModel gmuVM in CurrentTagDetails.GMUList)
        {
            if (gmuVM.DaysHunted > 0)
                valid = true;
        }
        return valid;
    }

    /// <summary>
    /// Checked only while still valid and when the tag asks about a beard. An empty answer fails;
    /// RADIO_VALUE_ONE needs TurkeyBeardInches above 0 and RADIO_VALUE_TWO passes. Since &amp;&amp;
    /// binds tighter than ||, RADIO_VALUE_ONE with 0 inches gives false.
    /// </summary>
    bool ValidateTurkeyBeard(bool valid)
    {
        if (valid && CurrentTagDetails.Tag.AskDidTurkeyHaveBeard)
        {
            if (!string.IsNullOrEmpty(CurrentTagDetails.TurkeyDidHaveBeardRadio))
            {
                valid = CurrentTagDetails.TurkeyDidHaveBeardRadio == MagicValues.RADIO_VALUE_ONE && CurrentTagDetails.TurkeyBeardInches > 0 || CurrentTagDetails.TurkeyDidHaveBeardRadio == MagicValues.RADIO_VALUE_TWO;
            }
            else
            {
                valid = false;
            }
        }
        return valid;
    }
    /// <summary>
    /// For an antlered animal each side needs points above 0 or a broken mark. Example: left 4,
    /// right 0 and not broken gives false.
    /// </summary>
    bool ValidateLeftRightPoints(bool valid)
    {
        if (valid && CurrentTagDetails.IsAntlered)
        {
            valid = (CurrentTagDetails.IsLeftAntlerBroken || CurrentTagDetails.LeftAntlerPoints > 0) &&
                (CurrentTagDetails.IsRightAntlerBroken || CurrentTagDetails.RightAntlerPoints > 0);
        }
        return valid;
    }
    /// <summary>
    /// When a species class list exists, at least one entry must be selected; an empty list leaves
    /// the result unchanged.
    /// </summary>
    bool ValidateSpeciesClass(bool valid)
    {
        if (valid && CurrentTagDetails.SpeciesClassDetailList.Count > 0)
        {
            bool hasSpecies = false;
            foreach (SpeciesClassDetailViewModel scdVM in CurrentTagDetails.SpeciesClassDetailList)
            {
                if (scdVM.IsSelected)
                    hasSpecies = true;
            }
            valid = hasSpecies;
        }
        return valid;
    }
    /// <summary>
    /// Same rule as ValidateSpeciesClass, applied to the subspecies list.
    /// </summary>
    bool ValidateSubSpecies(bool valid)
    {
        if (valid && CurrentTagDetails.SubSpeciesList.Count > 0)
        {
            bool hasSubSpecies = false;
            foreach (SubSpeciesDetailsViewModel subSpecieVM in CurrentTagDetails.SubSpeciesList)
            {
                if (subSpecieVM.IsSelected)
                    hasSubSpecies = true;
            }
            valid = hasSubSpecies;
        }
        return valid;
    }
    /// <summary>
    /// Runs regardless of the incoming value: with no kill unit selected it forces false, and it
    /// never turns false into true.
    /// </summary>
    bool ValidateKillUnit(bool valid)
    {
        if (!CurrentTagDetails.HasSelectedKillUnit)
        {
            valid = false;
        }
        return valid;
    }
    /// <summary>
    /// When the tag asks about observed turkeys, any non-empty radio value passes.
    /// </summary>
    bool ValidateDidObserveTurkey(bool valid)
    {
        if (valid && CurrentTagDetails.Tag.AskDidObserveTurkey)
        {
            valid = !string.IsNullOrEmpty(CurrentTagDetails.DidObserveTurkeyRadio);
        }
        return valid;
    }

    /// <summary>
    /// Navigates to the Questionnaire Review Page based on a tagdetails view model
    /// </summary>
    /// <param name="tagDetails"></param>
    /// <returns>Task</returns>
    private static async Task NavigateToQuestionnaireReview(TagDetailsViewModel tagDetails)
    {
        // The route carries the tag id as a query parameter named after
        // TagsViewModel.SelectedTagId.
        string navString = $"HunterTaggingQuestionnaireReview?{nameof(TagsViewModel.SelectedTagId)}={tagDetails.Tag.Id}";
        // Logs the current Shell location before leaving, to help trace navigation.
        App.AppLogger.LogDebug<TagItemViewModel>("Current Path: {CurrentPath}", Shell.Current.CurrentState.Location);
        await App.GoToAsync(navString, false);
    }

    /// <summary>
    /// Gets the TagResponse and GMUSHunted based on the TagDetailsViewModel
    /// </summary>
    /// <param name="tagDetails"></param>
    /// <returns>(TagResponse, GMUHunted) Response</returns>

    private async Task<(TagResponse Tag, List<GMUHunted> GMUHunted)> GetTagResponse(TagDetailsViewModel tagDetails)
    {
        //1. Setup the TagResponse object from the TagDetails VM
        TagResponse tagResponse = await App.CustomerApi.FindTagResponseAsync(tagDetails.Tag.Id);
        // 1a. Setup the Default Tag Response
        if (tagResponse == null)
        {
            // An existing saved response is reused and overwritten; otherwise a new one keyed by
            // the tag id is created.
            SetTagResponseDefaults(ref tagResponse, tagDetails.Tag.Id);
        }

        // A draw hunt stores DrawTagId and zeroes OTCTagId, and other hunts do the reverse.
        // DrawSeason becomes "OTC" whenever DrawTagId ends up 0.
        tagResponse.DrawTagId = tagDetails.Tag.IsDrawHunt ? tagDetails.Tag.DrawTagId : 0;
        tagResponse.OTCTagId = !tagDetails.Tag.IsDrawHunt ? tagDetails.Tag.OTCTagId : 0;
        tagResponse.DrawYear = tagDetails.Tag.Year;
        tagResponse.DrawSeason = tagResponse.DrawTagId > 0 ? tagDetails.Tag.DrawSeason : "OTC";
        tagResponse.HuntNumber = tagDetails.Tag.HuntNumber;
        // Only RADIO_VALUE_ONE maps to true; any other value, including empty, maps to false.
        tagResponse.DidHunt = tagDetails.DidHunt == Helpers.MagicValues.RADIO_VALUE_ONE; //YES
        tagResponse.KillUnit = tagDetails.SelectedKillUnit?.GMU;
        // 0 when no kill unit is selected; this value decides below whether GMU rows are added in
        // tagging mode.
        tagResponse.KillUnitId = tagDetails.SelectedKillUnit != null ? tagDetails.SelectedKillUnit.GMU.Id : 0;
        tagResponse.UnableToRecover = tagDetails.DidShootWoundedAnimal == Helpers.MagicValues.RADIO_VALUE_ONE; //YES

        // Only the first selected item of each list is saved; with nothing selected the ids become
        // 0 and the answers empty.
        var subSpeciesVM = tagDetails.SubSpeciesList.Where(s => s.IsSelected).FirstOrDefault();
        var speciesClassVM = tagDetails.SpeciesClassDetailList.Where(s => s.IsSelected).FirstOrDefault();
        var archeryVM = tagDetails.ArcheryWeaponList.Where(s => s.IsSelected).FirstOrDefault();

        tagResponse.SubSpeciesId = subSpeciesVM != null ? subSpeciesVM.SubSpecies.Id : 0;
        tagResponse.SubSpeciesAnswer = subSpeciesVM != null ? subSpeciesVM.SubSpecies.Name : string.Empty;
        tagResponse.SubSpecies = subSpeciesVM?.SubSpecies;

        tagResponse.SpeciesClass = speciesClassVM?.SpeciesClass;
        tagResponse.SpeciesClassId = speciesClassVM != null ? speciesClassVM.SpeciesClass.Id : 0;
        tagResponse.SpeciesClassAnswer = speciesClassVM != null ? speciesClassVM.SpeciesClass.Name : string.Empty;

        tagResponse.OTCArcheryWeaponCodeId = archeryVM != null ? archeryVM.OTCArcheryWeaponCode.OTCArcheryWeaponCodeId : 0;
        tagResponse.ArcheryWeaponAnswer = archeryVM != null ? archeryVM.OTCArcheryWeaponCode.Type : string.Empty;

        tagResponse.LeftAntlerPoints = tagDetails.LeftAntlerPoints;
        tagResponse.RightAntlerPoints = tagDetails.RightAntlerPoints;
        tagResponse.IsLeftAntlerBroken = tagDetails.IsLeftAntlerBroken;
        tagResponse.IsRightAntlerBroken = tagDetails.IsRightAntlerBroken;
        tagResponse.DidObserveTurkey = tagDetails.DidObserveTurkey;

        // A radio value that fails to parse, such as an empty one, leaves the answer at 0.
        int.TryParse(tagDetails.DidObserveTurkeyRadio, out int didObserveTurkeyIntValue);
        tagResponse.DidObserveTurkeyAnswer = didObserveTurkeyIntValue;
        tagResponse.DidObserveTurkeyAnswerReadable = tagDetails.DidObserveTurkeyRadioReadable ?? string.Empty;

        // Turkey Beard Info
        tagResponse.AskDidTurkeyHaveBeard = tagDetails.Tag.AskDidTurkeyHaveBeard;
        tagResponse.TurkeyDidHaveBeard = tagDetails.TurkeyDidHaveBeard;
        tagResponse.TurkeyBeardLengthInches = tagDetails.TurkeyBeardInches;

        // 2. Setup the GMUSHunted object from the TagDetails VM
        List<GMUHunted> gmuHunted = new List<GMUHunted>();

        // Questionnaire mode always adds GMU rows; tagging mode adds them only when a kill unit
        // was chosen.
        GetGMUSHunted(tagDetails, tagResponse, gmuHunted, !IsTaggingMode || tagResponse.KillUnitId > 0);

        return (tagResponse, gmuHunted);
    }


    /// <summary>
    /// Takes the variable by ref so the caller's null reference is replaced with the new instance.
    /// </summary>
    private static void SetTagResponseDefaults(ref TagResponse tagResponse, string tagId)
    {
        tagResponse = new TagResponse();
        tagResponse.Id = tagId;
        tagResponse.CreatedOn = App.CurrentDateTime;
        tagResponse.DidTagAnimal = false;
        tagResponse.TaggedOn = null;
    }
    /// <summary>
    /// True only for a positive day count.
    /// </summary>
    private bool Filter(int daysHunted)
    {
        return daysHunted > 0;
    }
    /// <summary>
    /// Appends to the caller's list one row per unit with DaysHunted above 0; units at 0 days are
    /// left out. Each call makes fresh Guid ids, and GMUId holds the unit variant id that the
    /// review page matches against the kill unit.
    /// </summary>
    private static void GetGMUSHunted(TagDetailsViewModel tagDetails, TagResponse tagResponse, List<GMUHunted> gmusHunted, bool addGMUSHunted)
    {
        if (addGMUSHunted)
        {
            var gmuHunts = tagDetails.GMUList.Where(gmu => gmu.DaysHunted > 0).ToList();

            gmuHunts.ForEach(gh =>
            {
                gmusHunted.Add(new GMUHunted
                {
                    Id = Guid.NewGuid(),
                    TagId = tagResponse.Id,
                    CreatedOn = App.CurrentDateTime,
                    DaysHunted = gh.DaysHunted,
                    HuntUnitVariantCode = gh.GMU.UnitVariantCode,
                    GMUId = gh.GMU.UnitVariantId,
                    IsKillUnit = gh.IsKillUnit
                });
            });
        }
    }
    /// <summary>
    /// Hunt units are always shown in tagging mode; in questionnaire mode they appear only after a
    /// "yes" to DidHunt.
    /// </summary>
    private bool GetShowHuntUnits()
    {
        return IsTaggingMode || CurrentTagDetails.DidHunt == MagicValues.RADIO_VALUE_ONE;
    }

    /// <summary>
    /// Shown only after a "yes" to DidHunt and when the tag asks about observed turkeys.
    /// </summary>
    private bool SetShowTurkeyQuestion()
    {
        return CurrentTagDetails.DidHunt == MagicValues.RADIO_VALUE_ONE && CurrentTagDetails.Tag.AskDidObserveTurkey;
    }

    /// <summary>
    /// Also needs a selected kill unit that is flagged IsKillUnit, so the beard question appears
    /// only for a tagged animal.
    /// </summary>
    private bool SetShowTurkeyBeardQuestion()
    {
        return CurrentTagDetails.DidHunt == MagicValues.RADIO_VALUE_ONE
            && CurrentTagDetails.Tag.AskDidTurkeyHaveBeard
            && CurrentTagDetails.SelectedKillUnit != null
            && CurrentTagDetails.SelectedKillUnit.IsKillUnit;
    }

    /// <summary>
    /// Requires a "yes" to DidHunt and a selected kill unit flagged IsKillUnit.
    /// </summary>
    private bool SetShowSpeciesClassList()
    {
        return CurrentTagDetails.DidHunt == MagicValues.RADIO_VALUE_ONE && CurrentTagDetails.SelectedKillUnit != null && CurrentTagDetails.SelectedKillUnit.IsKillUnit;
    }

    #endregion Private Methods and Functions

}
