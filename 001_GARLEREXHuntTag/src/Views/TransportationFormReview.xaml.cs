/*
 * Shows a transportation form for review and lets the user confirm or cancel it. Shell navigation
 * supplies SelectedTagId, whose setter loads the review into a single view model, binds it and
 * fills the customer identification area. Each time the page appears, the hunt season text is
 * rebuilt. Confirming asks through an action sheet, submits to the customer API, then opens
 * transportation instructions or returns to the tags page.
 */
using System;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.Library.Helpers;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(SelectedTagId), nameof(SelectedTagId))]
    public partial class TransportationFormReview : ContentPage {
        /// <summary>
        /// Created in the constructor and used by every handler, but it only becomes the
        /// BindingContext once SelectedTagId is set.
        /// </summary>
        private TransportationReviewViewModel _transportationReviewViewModel;
        private const int UnitRowHeight = 30;

        private string _selectedTagId;

        public TransportationFormReview() {
            InitializeComponent();

            _transportationReviewViewModel = new TransportationReviewViewModel();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            _transportationReviewViewModel.HuntSeason = _transportationReviewViewModel.FormatHuntSeason();
            _transportationReviewViewModel.AbbreviatedHuntSeason = _transportationReviewViewModel.FormatAbbreviatedHuntSeason();
        }

        public string SelectedTagId {
            set {
                _selectedTagId = value;
                // RunSync blocks the setter until SetupReview finishes, so the binding and
                // template below see loaded tag data.
                AsyncHelpers.RunSync(() => _transportationReviewViewModel.SetupReview(value));
                BindingContext = _transportationReviewViewModel;
                // Must run after SetupReview, since it reads TagCustomerIdentification from the
                // loaded review.
                _transportationReviewViewModel.SetCustomerIdentificationTemplate(CustomerIdentification, _transportationReviewViewModel.TagCustomerIdentification);
            }
        }

        private string _confirmationMessage;

        public string ConfirmationMessage {
            get {
                return _confirmationMessage;
            }

            set {
                _confirmationMessage = value;
            }
        }

        private void ConfirmTransportationForm_Clicked(object sender, EventArgs e) {
            Device.BeginInvokeOnMainThread(async () => {
                var result = await DisplayActionSheet(_transportationReviewViewModel.ConfirmationMessage, AppResources.Cancel, null, AppResources.Confirm);
                // Choosing Cancel or dismissing the sheet leaves the page as it is.
                if(result == AppResources.Confirm) {

                    //Submit Info
                    await App.CustomerApi.TransportationInformationConfirmed(_transportationReviewViewModel.TagResponse,
                        _transportationReviewViewModel.CurrentTagDetails.Tag);

                    //Move to next page.
                    App.AppLogger.LogDebug<TagItemViewModel>("Current Path: {CurrentPath}", Shell.Current.CurrentState.Location);

                    // A positive KillUnitId leads to the instructions page for the same tag; zero
                    // or less unlocks syncing and returns to the tags list.
                    if(_transportationReviewViewModel.TagResponse.KillUnitId > 0) {
                        await App.GoToAsync($"{nameof(TransportationInstructionsPage)}?SelectedTagId={_transportationReviewViewModel.CurrentTagDetails.Tag.Id}");
                    } else {
                        //this will only kick in when we are doing a review after success, so need to clear the sync.
                        App.UnlockAPISyncing();
                        // The absolute route carries the customer id in the action, so customer 42
                        // gives Action=ReloadData_42.
                        await App.GoToAsync($"///{nameof(TagsPage)}?Action=ReloadData_{_transportationReviewViewModel.CurrentTagDetails.Tag.CustomerId}");
                    }
                }
            });
        }

        private async void CancelTransportation_Clicked(object sender, EventArgs e) {
            // Returns the same way as a confirmed review, but submits nothing and leaves syncing
            // untouched.
            await App.GoToAsync($"///{nameof(TagsPage)}?Action=ReloadData_{_transportationReviewViewModel.CurrentTagDetails.Tag.CustomerId}");
        }
    }
}
