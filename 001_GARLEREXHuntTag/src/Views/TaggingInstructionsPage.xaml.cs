/*
 * Shows tagging instructions for one tag, chosen through the SelectedTagId query parameter.
 * Setting that parameter locks API syncing, loads the tag and its response, and picks the buttons:
 * Complete for an unconfirmed response, Close for a confirmed one. Complete marks the response as
 * confirmed and ready to upload, saves it, unlocks syncing and returns to TagsPage. Close only
 * unlocks syncing and returns.
 */
using System;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using GARLEREX.Library.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(SelectedTagId), nameof(SelectedTagId))]
    public partial class TaggingInstructionsPage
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

                // Syncing stays locked from here until Complete_Clicked or Close_Clicked calls
                // App.UnlockAPISyncing.
                App.LockAPISyncing();
                AsyncHelpers.RunSync(() =>
                {
                    // Both requests are started before either is waited on, so they run side by
                    // side. The setter then blocks on both before reading their results.
                    tagTask = App.CustomerApi.GetTagAsync(_selectedTagId);
                    tagResponseTask = App.CustomerApi.FindTagResponseAsync(_selectedTagId);
                    return tagTask;
                });

                tagTask.Wait();
                tagResponseTask.Wait();

                _tag = tagTask.Result;
                _tagResponse = tagResponseTask.Result;

                if (_tagResponse.TaggingInstructionsConfirmedOn.HasValue)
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

                // A confirmed response shows the validation code at once. Otherwise the code stays
                // hidden until the checkbox is ticked.
                TagValidationCode.IsVisible = ConfirmInstructionsCheckbox.IsChecked || Close.IsVisible;
                TagValidationCode.Text = string.Format(AppResources.TaggingInstructionsValidationCode, _tag.TagValidationCode);
            }
        }

        public TaggingInstructionsPage()
        {
            InitializeComponent();
            ConfirmInstructionsCheckbox.ScaleX = 1.5;
            ConfirmInstructionsCheckbox.ScaleY = 1.5;
        }

        [Obsolete("Unused at the moment.")]
        public async Task SpeakNowDefaultSettings()
        {
            await TextToSpeech.SpeakAsync(GetTextToSpeek());
        }

        [Obsolete("Unused at the moment.")]
        void ListenButton_Clicked(object sender, EventArgs e)
        {
            SpeakNowDefaultSettings();
        }

        string GetTextToSpeek()
        {
            return string.Empty;
        }

        async void Complete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // update response confirm
                TagResponse tagResponse = await App.CustomerApi.FindTagResponseAsync(_tag.Id);
                // All three fields are set on the freshly fetched response before the one
                // SaveTagResponse call. The confirmation time comes from App.CurrentDateTime.
                tagResponse.IsUploaded = false;
                tagResponse.IsTagResponseReadyToUpload = true;
                tagResponse.TaggingInstructionsConfirmedOn = App.CurrentDateTime;
                await App.CustomerApi.SaveTagResponse(tagResponse);
                AppCenterService.Current.CustomerConfirmedPhysicalTag(_tag.CustomerId, _tag.Id);
                App.UnlockAPISyncing();
                // The absolute route resets the Shell stack to TagsPage. The Action value carries
                // the customer id, for example ReloadData_42 for customer 42.
                await App.GoToAsync($"///{nameof(TagsPage)}?Action=ReloadData_{_tag.CustomerId}", false);
            }
            // Exception added to handle when the user goes through the process too fast and does not give time to sync.
            catch (ArgumentOutOfRangeException)
            {
                await App.ForceRefresh(AppResources.CompletedTaggingRefresh);
            }
        }

        async void Close_Clicked(object sender, EventArgs e)
        {
            App.UnlockAPISyncing();
            // Same unlock and route as Complete_Clicked, but the response is not changed.
            await App.GoToAsync($"///{nameof(TagsPage)}?Action=ReloadData_{_tag.CustomerId}", false);
        }

        async void ConfirmInstructionsCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender == ConfirmInstructionsCheckbox)
            {
                // Unticking hides the code again. After either change the page scrolls until the
                // end of FakeLayout is in view.
                TagValidationCode.IsVisible = ConfirmInstructionsCheckbox.IsChecked;
                await MainScrollView.ScrollToAsync(FakeLayout, ScrollToPosition.End, true);
            }
        }
    }
}
