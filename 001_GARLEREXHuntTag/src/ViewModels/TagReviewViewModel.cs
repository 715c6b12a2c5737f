/*
 * Builds a read-only summary of the saved response for one tag before it is confirmed. SetupReview
 * loads the tag, its saved TagResponse and its GMUHunted rows, turns booleans and answers into
 * display strings from AppResources, and splits the hunted units into the kill unit and the
 * others. The TagResponse property reads CurrentTagResponse, so that value must be assigned before
 * the formatting steps run. Any exception is logged as JSON, and properties set before the failure
 * keep their values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using GARLEREX.Library.Helpers;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.ViewModels;

/// <summary>
/// Shell sets TagId from the query string, while SetupReview takes the id as an argument.
/// </summary>
[QueryProperty(nameof(TagId), nameof(TagId))]
public class TagReviewViewModel : CustomerBaseViewModel
{
    #region Private Variables
    /// <summary>
    /// Formatted strings bound by the review page; null hides an answer.
    /// </summary>
    string _otcArcheryWeaponResponse;
    string _subSpeciesResponse;
    string _speciesClassResponse;
    int _totalDaysHunted;

    /// <summary>
    /// The row for the unit where the animal was taken, kept apart from the other hunted units.
    /// </summary>
    GMUHunted _killUnitGMUHunted;
    List<GMUHunted> _otherGMUSHunted;

    string _didHuntAnswer;
    string _leftAntlerBrokenAnswer;
    string _rightAntlerBrokenAnswer;
    string _didObserveTurkeyAnswer;
    string _unableToRecover;
    string _didTagAnimal;
    bool _askDidTurkeyHaveBeard;
    bool _showPointsAnswers;
    string _turkeyDidHaveBeardRadioReadable;


    string _turkeyDidHaveBeardRadio;
    bool _turkeyDidHaveBeard;
    /// <summary>
    /// Holds the label text followed by the length, not a bare number.
    /// </summary>
    string _turkeyBeardInches;

    string _confirmationMessage;
    #endregion Private Variables

    public string TagId { get; set; }

    #region Public Methods and Functions

    /// <summary>
    /// Setup the Review Page based on the Tag ID
    /// </summary>
    /// <param name="tagId">The tag id to use for lookup</param>
    public async Task SetupReview(string tagId)
    {
        try
        {
            //1. Setup the Tag Response Details
            Tag tag = await App.CustomerApi.GetTagAsync(tagId);
            CurrentTagDetails = new TagDetailsViewModel(tag);

            // If no response was saved, the reads of TagResponse below throw and the catch logs
            // the error.
            CurrentTagResponse = await App.CustomerApi.FindTagResponseAsync(tagId);
            List<GMUHunted> gmusHunted = await App.CustomerApi.FindGMUSHuntedAsync(tagId);

            HuntSeason = FormatHuntSeason();
            AbbreviatedHuntSeason = FormatAbbreviatedHuntSeason();

            // TagResponse is CurrentTagResponse, assigned just above.
            DidHuntAnswer = FormatBool(TagResponse.DidHunt);
            // "Tagged" is derived from a non-zero KillUnitId rather than read from a stored flag.
            DidTagAnimal = FormatBool(CurrentTagResponse.KillUnitId > 0);
            LeftAntlerBrokenAnswer = FormatBool(CurrentTagResponse.IsLeftAntlerBroken);
            RightAntlerBrokenAnswer = FormatBool(CurrentTagResponse.IsRightAntlerBroken);
            DidObserveTurkeyAnswer = TagResponse.DidObserveTurkeyAnswerReadable;
            AskDidTurkeyHaveBeard = TagResponse.AskDidTurkeyHaveBeard;
            // Label and length joined by a space, such as the label followed by 9 for a 9-inch
            // beard.
            TurkeyBeardInches = $"{AppResources.QuestionnaireTurkeyBeardInchesLabel} {TagResponse.TurkeyBeardLengthInches}";
            TurkeyDidHaveBeardRadioReadable = TagResponse.TurkeyDidHaveBeard ? AppResources.Yes : AppResources.No;
            UnableToRecover = FormatBool(TagResponse.UnableToRecover);

            // Both splits match rows by TagResponse.KillUnit; the total adds every row, including
            // the kill unit. Example: kill unit 2 days and others 3 and 1 give 6.
            OtherGMUSHunted = GetOtherGMUSHunted(gmusHunted);
            KillUnitGMUHunted = GetKillUnitGMUSHunted(gmusHunted);
            TotalDaysHunted = GetTotalDaysHunted(gmusHunted);

            // The archery answer is shown only when the tag has any OTC archery weapon codes;
            // otherwise null hides it.
            OTCArcheryWeaponResponse = GetOTCArcheryWeapon(CurrentTagDetails.Tag.OTCArcheryWeaponCodes.Count > 0 ? TagResponse.ArcheryWeaponAnswer : null);
            SubSpeciesResponse = GetSubSpeciesClass(CurrentTagDetails.Tag.Species, TagResponse.SubSpecies?.Name);
            SpeciesClassResponse = GetSubSpeciesClass(CurrentTagDetails.Tag.Species, TagResponse.SpeciesClass?.Name);

            // Antler point answers appear only when the saved species class is antlered; with no
            // class this is false.
            ShowPointsAnswers = TagResponse.SpeciesClass?.IsAntlered ?? false;
            // The confirmation text depends on whether a kill-unit row was found among the hunted
            // units.
            ConfirmationMessage = KillUnitGMUHunted != null ? AppResources.ConfirmApplyTag : AppResources.ConfirmQuestionnaireResponses;

            //2. Setup the Customer Identification
            Customer c = await App.CustomerApi.GetCustomerAsync(CurrentTagDetails.Tag.CustomerId);
            TagCustomerIdentification = new CustomerIdentificationViewModel(c, PopulateAddress(c), tag);
        }
        catch (Exception ex)
        {
            // The exception is serialized to single-line JSON for the log.
            App.AppLogger.LogError<TagReviewViewModel>("SetupReview - Exception: " + GeneralHelper.NewtonsoftJsonStringify(ex, Newtonsoft.Json.Formatting.None));
        }
    }
    #endregion Public Methods And Functions

    #region Properties
    /// <summary>
    /// A read-only alias of CurrentTagResponse that raises no change notification of its own.
    /// </summary>
    public TagResponse TagResponse { get => CurrentTagResponse; }
    public string OTCArcheryWeaponResponse { get => _otcArcheryWeaponResponse; set => SetProperty(ref _otcArcheryWeaponResponse, value); }
    public string SubSpeciesResponse { get => _subSpeciesResponse; set => SetProperty(ref _subSpeciesResponse, value); }
    public string SpeciesClassResponse { get => _speciesClassResponse; set => SetProperty(ref _speciesClassResponse, value); }
    public int TotalDaysHunted { get => _totalDaysHunted; set => SetProperty(ref _totalDaysHunted, value); }

    public GMUHunted KillUnitGMUHunted { get => _killUnitGMUHunted; set => SetProperty(ref _killUnitGMUHunted, value); }
    public List<GMUHunted> OtherGMUSHunted { get => _otherGMUSHunted; set => SetProperty(ref _otherGMUSHunted, value); }

    public string DidHuntAnswer { get => _didHuntAnswer; set => SetProperty(ref _didHuntAnswer, value); }
    public string LeftAntlerBrokenAnswer { get => _leftAntlerBrokenAnswer; set => SetProperty(ref _leftAntlerBrokenAnswer, value); }
    public string RightAntlerBrokenAnswer { get => _rightAntlerBrokenAnswer; set => SetProperty(ref _rightAntlerBrokenAnswer, value); }
    public string DidObserveTurkeyAnswer { get => _didObserveTurkeyAnswer; set => SetProperty(ref _didObserveTurkeyAnswer, value); }
    public string UnableToRecover { get => _unableToRecover; set => SetProperty(ref _unableToRecover, value); }
    public string DidTagAnimal { get => _didTagAnimal; set => SetProperty(ref _didTagAnimal, value); }
    public bool AskDidTurkeyHaveBeard { get => _askDidTurkeyHaveBeard; set => SetProperty(ref _askDidTurkeyHaveBeard, value); }
    public bool ShowPointsAnswers { get => _showPointsAnswers; set => SetProperty(ref _showPointsAnswers, value); }
    public string TurkeyDidHaveBeardRadioReadable { get => _turkeyDidHaveBeardRadioReadable; set => SetProperty(ref _turkeyDidHaveBeardRadioReadable, value); }


    public string TurkeyDidHaveBeardRadio { get => _turkeyDidHaveBeardRadio; set => SetProperty(ref _turkeyDidHaveBeardRadio, value); }
    public bool TurkeyDidHaveBeard { get => _turkeyDidHaveBeard; set => SetProperty(ref _turkeyDidHaveBeard, value); }


    public string TurkeyBeardInches { get => _turkeyBeardInches; set => SetProperty(ref _turkeyBeardInches, value); }

    public string ConfirmationMessage { get => _confirmationMessage; set => SetProperty(ref _confirmationMessage, value); }

    #endregion Properties

    #region Private Methods and Functions

    /// <summary>
    /// false gives AppResources.No and true gives AppResources.Yes.
    /// </summary>
    private string FormatBool(bool value)
    {
        return value == false ? AppResources.No : AppResources.Yes;
    }
    /// <summary>
    /// Null or empty values give null so the page hides the line; otherwise the species and value
    /// fill the label format.
    /// </summary>
    private string GetSubSpeciesClass(string species, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }
        else
        {
            return string.Format(AppResources.QuestionnaireResponseSubSpeciesClassLabel, species, value);
        }
    }
    private string GetOTCArcheryWeapon(string weapon)
    {
        if (string.IsNullOrEmpty(weapon))
        {
            return null;
        }
        else
        {
            return string.Format(AppResources.QuestionnaireResponseOTCArcheryWeaponLabel, weapon);
        }
    }
    /// <summary>
    /// Null or empty input gives an empty list. Otherwise rows whose GMUId equals the kill unit's
    /// UnitVariantId are excluded.
    /// </summary>
    private List<GMUHunted> GetOtherGMUSHunted(List<GMUHunted> gmusHunted)
    {
        if (gmusHunted == null || gmusHunted.Count == 0)
        {
            return new List<GMUHunted>();
        }
        else
        {
            // With no kill unit every hunted unit is listed here.
            return gmusHunted.Where(gh => TagResponse.KillUnit == null || gh.GMUId != TagResponse.KillUnit.UnitVariantId).ToList();
        }
    }
    /// <summary>
    /// Sums DaysHunted over every row, including the kill unit.
    /// </summary>
    private int GetTotalDaysHunted(List<GMUHunted> gmusHunted)
    {
        return gmusHunted.Sum(s => s.DaysHunted);
    }
    /// <summary>
    /// Returns the first row whose GMUId equals the kill unit's UnitVariantId, or null when there
    /// are no rows or no kill unit.
    /// </summary>
    private GMUHunted GetKillUnitGMUSHunted(List<GMUHunted> gmusHunted)
    {
        if (gmusHunted == null || gmusHunted.Count == 0)
        {
            return null;
        }
        else
        {
            return gmusHunted.Where(gh => TagResponse.KillUnit != null && gh.GMUId == TagResponse.KillUnit.UnitVariantId).FirstOrDefault();
        }
    }
    #endregion Private Methods and Functions
}
