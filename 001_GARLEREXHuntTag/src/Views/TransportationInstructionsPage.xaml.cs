/*
 * Shows carcass transportation instructions for the tag whose id arrives as the SelectedTagId
 * query property. Setting that property locks API syncing, loads the tag and its response
 * synchronously, chooses buttons by whether the tags page is current, and fills in the validation
 * codes. Close and Complete release the lock and navigate back to the tags page with a reload
 * action for the tag's customer, so each lock is paired with one of those buttons.
 */
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.Models;
using GARLEREX.Library.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views
{
    [QueryProperty("SelectedTagId", "SelectedTagId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransportationInstructionsPage : ContentPage
    {
        Task<Tag> tagTask;
        Task<TagResponse> tagResponseTask;
        Tag _tag;
        TagResponse _tagResponse;
        string _selectedTagId;

        public string SelectedTagId
        {
            set
            {
                _selectedTagId = value;

                // Taken before loading; only Close_Clicked releases it, and Complete_Clicked goes
                // through it.
                App.LockAPISyncing();
                // Both requests are started inside the lambda before either is waited on; Wait
                // then blocks until each finishes, throwing AggregateException if one faulted.
                AsyncHelpers.RunSync(() =>
                {
                    tagTask = App.CustomerApi.GetTagAsync(_selectedTagId);
                    tagResponseTask = App.CustomerApi.FindTagResponseAsync(_selectedTagId);
                    return tagTask;
                });
                tagTask.Wait();
                tagResponseTask.Wait();
                _tag = tagTask.Result;
                _tagResponse = tagResponseTask.Result;

                // From the tags page the page is view-only with just Close; otherwise the confirm
                // checkbox and Complete are shown.
                if(App.IsTagsPageCurrent)
                {
                    ConfirmInstructions.IsVisible = false;
                    Complete.IsVisible = false;
                    Close.IsVisible = true;
                }
                else
                {
                    ConfirmInstructions.IsVisible = true;
                    Complete.IsVisible = true;
                    Close.IsVisible = false;
                }

                // In view-only mode the code shows at once; otherwise only after the checkbox is
                // checked.
                TagValidationCode.IsVisible = ConfirmInstructionsCheckbox.IsChecked || Close.IsVisible;
                TagValidationCode2.IsVisible = false;
                TagValidationCode.Text = string.Format(AppResources.PrimaryTransportationInstructionsValidationCode, _tag.CarcassTransportationValidationCode);
                // The second code appears only when TransportationInfo has at least two entries;
                // Take(2) stops counting after two.
                if(_tagResponse.TransportationInfo.Take(2).ToList().Count() > 1)
                {
                    TagValidationCode2.IsVisible = ConfirmInstructionsCheckbox.IsChecked || Close.IsVisible;
                    TagValidationCode2.Text = string.Format(AppResources.SecondaryTransportationInstructionsValidationCode, _tag.HeadTransportationValidationCode);
                }
            }
        }

        public TransportationInstructionsPage()
        {
            InitializeComponent();
            ConfirmInstructionsCheckbox.ScaleX = 1.5;
            ConfirmInstructionsCheckbox.ScaleY = 1.5;
        }

        /// <summary>
        /// This does not set the voice properties when talking.
        /// </summary>
        /// <returns>Operation that has completed.</returns>
        [Obsolete("Not currently used.")]
        public async Task SpeakNowDefaultSettings() => await TextToSpeech.SpeakAsync(GetTextToSpeek());
        
        [Obsolete("Not currently used.")]
        void ListenButton_Clicked(object sender, EventArgs e) => SpeakNowDefaultSettings();

        string GetTextToSpeek() => String.Join(" ", HelpHeaderText.Text, TransportationInstructionsHelpText.Text);

        async void Close_Clicked(object sender, EventArgs e)
        {
            App.UnlockAPISyncing();
            // The triple-slash route makes TagsPage the absolute target, with the action carrying
            // the customer id, for example ReloadData_42 for customer 42; navigation is not
            // animated.
            await App.GoToAsync($"///{nameof(TagsPage)}?Action=ReloadData_{_tag.CustomerId}", false);
        }

        /// <summary>
        /// The transportation details were confirmed and queued on the review page, so completing
        /// releases the sync lock and returns to the tags page as Close does.
        /// </summary>
        void Complete_Clicked(object sender, EventArgs e) => Close_Clicked(sender, e);

        async void ConfirmInstructionsCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if(sender == ConfirmInstructionsCheckbox)
            {
                TagValidationCode.IsVisible = ConfirmInstructionsCheckbox.IsChecked;
                TagValidationCode2.IsVisible = ConfirmInstructionsCheckbox.IsChecked;

                // Scrolls to the end of FakeLayout so the codes just shown come into view.
                await MainScrollView.ScrollToAsync(FakeLayout, ScrollToPosition.End, animated: true);
            }
        }
    }
}
