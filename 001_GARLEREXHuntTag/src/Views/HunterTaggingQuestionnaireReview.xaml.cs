using System.Threading.Tasks;
using GARLEREX.Library.Helpers;
using GARLEREX.HuntTag.Controls;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GARLEREX.HuntTag.Helpers;

namespace GARLEREX.HuntTag.Views
{
    [QueryProperty(nameof(SelectedTagId), nameof(SelectedTagId))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HunterTaggingQuestionnaireReview : ContentPage
    {
        TagReviewViewModel _tagReviewViewModel;

        const int UnitRowHeight = 30; // This value used to calculate how much room we need to let the other units hunted collection view occupy

        string _selectedTagId;

        string _confirmationMessage;


        public HunterTaggingQuestionnaireReview()
        {
            InitializeComponent();

            _tagReviewViewModel = new TagReviewViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Because we're display a list of collections we need to adjust the size of the collection view for our stack panel contents
            CalculateOtherUnitsHuntedSectionHeight();

            // This recomputes on every appearance, using the data loaded when SelectedTagId was
            // set.
            _tagReviewViewModel.HuntSeason = _tagReviewViewModel.FormatHuntSeason();
            _tagReviewViewModel.AbbreviatedHuntSeason = _tagReviewViewModel.FormatAbbreviatedHuntSeason();
        }


        void CalculateOtherUnitsHuntedSectionHeight()
        {
            // Because we're display a list of collections we need to adjust the size of the collection view for our stack panel contents

            int totalHeight = 0;

            if (_tagReviewViewModel.OtherGMUSHunted.Count > 0)
            {
                // One extra row is added on top of the unit rows, so 3 other units give 3 * 30 +
                // 30 = 120. With no other units the height stays 0 and the view takes no room.
                totalHeight = (_tagReviewViewModel.OtherGMUSHunted.Count * UnitRowHeight) + UnitRowHeight;
            }

            OtherUnitsHuntedView.HeightRequest = totalHeight;
        }

        public string SelectedTagId
        {
            set
            {
                _selectedTagId = value;

                // The setter blocks until the review data is loaded, so the BindingContext
                // assigned next already holds the loaded data when the bindings first read it.
                AsyncHelpers.RunSync(() => _tagReviewViewModel.SetupReview(value));

                BindingContext = _tagReviewViewModel;

                // This runs after BindingContext is assigned, so the template is set up against
                // the loaded identification details.
                _tagReviewViewModel.SetCustomerIdentificationTemplate(CustomerIdentification, _tagReviewViewModel.TagCustomerIdentification);
            }
        }

        public string ConfirmationMessage
        {
            get { return _confirmationMessage; } set { _confirmationMessage = value; }
        }

        async void ConfirmTagQuestionnaire_Clicked(object sender, System.EventArgs e)
        {
            await ProcessConfirm();
        }

        async Task ProcessConfirm()
        {
            // The answers are saved before either navigation branch runs, so both paths leave with
            // the response stored.
            await App.CustomerApi.TagIsAppliedOrQuestionnaireAnswered(_tagReviewViewModel.TagResponse, _tagReviewViewModel.CurrentTagDetails.Tag);

            App.AppLogger.LogDebug<TagItemViewModel>($"TagItemViewModel - ProcessConfirm - Handle Tagging or Questionnaire");

            // Take this condition out if you are changing routes to where questionnaires aren't censured for hunts that didn't end in a harvest.
            if (_tagReviewViewModel.TagResponse.KillUnitId > 0)
            {

                // Only a positive KillUnitId reaches this branch. API syncing is not unlocked on
                // this path.
                AppCenterService.Current.CustomerConfirmedElectronicTag(_tagReviewViewModel.CurrentTagDetails.Tag.CustomerId, _tagReviewViewModel.CurrentTagDetails.Tag.Id);

                App.AppLogger.LogDebug<TagItemViewModel>($"{nameof(TagItemViewModel)} - {nameof(ProcessConfirm)} - CustomerId: {_tagReviewViewModel.CurrentTagDetails.Tag.CustomerId}, TagId: {_tagReviewViewModel.CurrentTagDetails.Tag.Id} - Navigating To {nameof(TaggingInstructionsPage)}.");

                await App.GoToAsync($"{nameof(TaggingInstructionsPage)}?SelectedTagId={_tagReviewViewModel.CurrentTagDetails.Tag.Id}");
            }
            else
            {
                App.UnlockAPISyncing();

                AppCenterService.Current.QuestionnaireAnswered(_tagReviewViewModel.CurrentTagDetails.Tag.CustomerId, _tagReviewViewModel.CurrentTagDetails.Tag.Id);

                App.AppLogger.LogDebug<TagItemViewModel>($"{nameof(TagItemViewModel)} - {nameof(ProcessConfirm)} -  - CustomerId: {_tagReviewViewModel.CurrentTagDetails.Tag.CustomerId}, TagId: {_tagReviewViewModel.CurrentTagDetails.Tag.Id} - Saving Questionnaire.");

                // The "///" route resets the navigation stack to TagsPage. The Action value
                // carries the customer id so the list reloads for that customer.
                await App.GoToAsync($"///{nameof(TagsPage)}?Action=ReloadData_{_tagReviewViewModel.CurrentTagDetails.Tag.CustomerId}");
            }
        }

        async void CancelQuestionnaire_Clicked(object sender, System.EventArgs e)
        {
            // The absolute route rebuilds the stack as TagsPage, then the questionnaire, so the
            // hunter returns to editing the answers without saving.
            await App.GoToAsync($"///{nameof(TagsPage)}/{nameof(HunterTaggingQuestionnaire)}");
        }


        
    }
}
