/*
 * Drives the form that records up to two transportation entries for one tag.
 * SetupTransportationInformation loads the tag, its response and its customer, then fills two
 * slots. An entry already stored in the response is shown with its slot disabled, and a missing
 * one starts as a new, editable record. Changing either transport choice sends
 * "ValidateTransportation", which this view model handles by recomputing IsValidForm.
 * ReviewPageCommand adds the filled editable slots to the response, saves it, and navigates back
 * to the tags page or on to the review page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Views;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.ViewModels
{
    public class TransportationFormViewModel : CustomerBaseViewModel
    {
        private bool _isTransportation1Enabled;
        private bool _isTransportation2Enabled;
        private string _toTransport;
        private string _toTransport2;
        private bool _isTaggingMode;
        private TransportationInfo _currentTransportationInfo;
        private TransportationInfo _secondTransportationInfo;
        private bool _isValidForm;

        /// <summary>
        /// Empty records let the form bind before SetupTransportationInformation replaces them.
        /// </summary>
        public TransportationFormViewModel()
        {
            CurrentTransportationInfo = new TransportationInfo();
            SecondTransportationInfo = new TransportationInfo();
        }

        public async Task SetupTransportationInformation(bool taggingMode, string tagId)
        {
            var tag = await App.CustomerApi.GetTagAsync(tagId);
            var tagResponse = await App.CustomerApi.FindTagResponseAsync(tagId);
           
            CurrentTagDetails = new TagDetailsViewModel(tag)
            {
                DidShootWoundedAnimal = String.Empty
            };
            // Slot 1 is set up before slot 2, and each call also sets that slot's transport choice
            // or its enabled flag.
            CurrentTransportationInfo = CreateTransportationInfo(tagResponse, 1);
            SecondTransportationInfo = CreateTransportationInfo(tagResponse, 2);
            IsTaggingMode = taggingMode;

            CurrentTagDetails.DidHunt = IsTaggingMode ? MagicValues.RADIO_VALUE_ONE : String.Empty;
            HuntSeason = FormatHuntSeason();
            AbbreviatedHuntSeason = FormatAbbreviatedHuntSeason();
            
            var customer = await App.CustomerApi.GetCustomerAsync(CurrentTagDetails.Tag.CustomerId);
            TagCustomerIdentification =  new CustomerIdentificationViewModel(customer, PopulateAddress(customer), tag);
            
            // Subscribed last, so the ToTransport and ToTransport2 assignments made by
            // CreateTransportationInfo above trigger no validation; later changes do, with the
            // check run on the main thread.
            MessagingCenter.Subscribe<ICustomerApi>(this, "ValidateTransportation", app =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    ValidateTransportationForm();
                }); 
            });
        }

        public bool IsTransportation1Enabled
        {
            get => _isTransportation1Enabled;
            set => SetProperty(ref _isTransportation1Enabled, value);
        }

        public bool IsTransportation2Enabled
        {
            get => _isTransportation2Enabled;
            set => SetProperty(ref _isTransportation2Enabled, value);
        }

        /// <summary>
        /// If the response holds at least order records, this returns the stored one at that
        /// position, disables the slot and maps IsTransport to RADIO_VALUE_ONE or RADIO_VALUE_TWO.
        /// Otherwise it enables the slot and returns a new record with a fresh Id linked to the
        /// response. Example: with one stored record, order 1 gets the stored record in a disabled
        /// slot, and order 2 gets a new editable record with Order 2.
        /// </summary>
        private TransportationInfo CreateTransportationInfo(TagResponse tagResponse, byte order)
        {
            if (tagResponse?.TransportationInfo.Count >= order)
            {
                if (order == 1)
                {
                    ToTransport = tagResponse.TransportationInfo[order - 1].IsTransport
                        ? MagicValues.RADIO_VALUE_ONE
                        : MagicValues.RADIO_VALUE_TWO;

                    IsTransportation1Enabled = false;
                }
                else
                {
                    ToTransport2 = tagResponse.TransportationInfo[order - 1].IsTransport
                        ? MagicValues.RADIO_VALUE_ONE
                        : MagicValues.RADIO_VALUE_TWO;

                    IsTransportation2Enabled = false;
                }

                return tagResponse.TransportationInfo[order - 1];
            }

            if (order == 1)
            {
                IsTransportation1Enabled = true;
            }
            else
            {
                IsTransportation2Enabled = true;
            }
            
            // The new record is not added to the response here; GetTagResponse adds it only once
            // one of its fields has text.
            return new TransportationInfo()
            {
                Id = Guid.NewGuid(),
                TagResponseId = tagResponse.Id,
                Order = order,
                TagResponse = tagResponse
            };
        }
        public ICommand ReviewPageCommand =>
            new Command<TagDetailsViewModel>(async (TagDetailsViewModel tagDetails) =>
            {
                // Gets any existing data, if there is any 
                try
                {
                    // The response is rebuilt from storage plus the editable slots and saved
                    // before navigating. Any failure is logged, and no navigation takes place.
                    CurrentTagResponse = await GetTagResponse(tagDetails);
                    await App.CustomerApi.SaveTagResponse(CurrentTagResponse);
                        
                    await  NavigateToTransportationReview(tagDetails);

                }
                catch(Exception ex)
                {
                    App.AppLogger.LogError<TagItemViewModel>(ex, $"Error saving and navigating to the review page.");
                }
            });

        private async Task NavigateToTransportationReview(TagDetailsViewModel tagDetails)
        {
            // Both slots are disabled only when both records were already stored, so nothing new
            // is reviewed. API syncing is unlocked, and the app returns to the tags page with a
            // reload request.
            if (!IsTransportation1Enabled && !IsTransportation2Enabled)
            {
                App.UnlockAPISyncing();
                await App.GoToAsync($"///TagsPage?Action=ReloadData");
            }
            else
            {
                String navigateToUrl = $"TransportationFormReview?SelectedTagId={tagDetails.Tag.Id}";
                App.AppLogger.LogDebug<TagItemViewModel>("Current Path: {CurrentPath}", Shell.Current.CurrentState.Location);
                await App.GoToAsync(navigateToUrl);
            }
        }
        private async Task<TagResponse> GetTagResponse(TagDetailsViewModel tagDetails)
        {
            // Starts from the stored response when one exists, so stored records stay in it and
            // new ones are appended after them.
            var tagResponse = await App.CustomerApi.FindTagResponseAsync(tagDetails.Tag.Id);
            
            if (tagResponse == null)
            {
                SetTagResponseDefaults(ref tagResponse, tagDetails.Tag.Id);
            }

            // A record is added only if at least one of its fields has text. A stored, disabled
            // record is already in the list and is not added again.
            if (IsTransportation1Enabled && IsInfoRequired(CurrentTransportationInfo))
            {
                // The radio choice becomes IsTransport here, and the record is stamped with the
                // current UTC time.
                CurrentTransportationInfo.IsTransport = ToTransport == MagicValues.RADIO_VALUE_ONE;
                CurrentTransportationInfo.TransportationDate = DateTime.UtcNow;
                tagResponse.TransportationInfo.Add(CurrentTransportationInfo);
            }
            
            if (IsTransportation2Enabled && IsInfoRequired(SecondTransportationInfo))
            {
                SecondTransportationInfo.IsTransport = ToTransport2 == MagicValues.RADIO_VALUE_ONE;
                SecondTransportationInfo.TransportationDate = DateTime.UtcNow;
                tagResponse.TransportationInfo.Add(SecondTransportationInfo);
            }

            return tagResponse;
        }
       
        /// <summary>
        /// Builds a fresh untagged response for the tag, with CreatedOn taken from
        /// App.CurrentDateTime. The parameter is passed by ref so the caller's variable ends up
        /// holding it.
        /// </summary>
        private static void SetTagResponseDefaults(ref TagResponse tagResponse, string tagId)
        {
            tagResponse = new TagResponse();
            tagResponse.Id = tagId;
            tagResponse.CreatedOn = App.CurrentDateTime;
            tagResponse.DidTagAnimal = false; 
            tagResponse.TaggedOn = null;
        }
        
        private bool Filter(int daysHunted) => daysHunted > 0;

        public string ToTransport
        {
            get => _toTransport;
            set {
                // The message goes out before the value is stored. Its handler defers validation
                // through BeginInvokeOnMainThread, so the check reads the new value.
                MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateTransportation");
                SetProperty(ref _toTransport, value);
            }
        }

        public string ToTransport2
        {
            get => _toTransport2;
            set {
                MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateTransportation");
                SetProperty(ref _toTransport2, value);
            }
        }

        public bool IsTaggingMode
        {
            get => _isTaggingMode;
            set => SetProperty(ref _isTaggingMode, value);
        }

        /// <summary>
        /// The form is valid only when both slots pass IsInfoValid. Stored, disabled slots are
        /// checked too, using their current values.
        /// </summary>
        private void ValidateTransportationForm()
        {
            var validFormInfo1 = IsInfoValid(CurrentTransportationInfo, ToTransport);
            var validFormInfo2 = IsInfoValid(SecondTransportationInfo, ToTransport2);
            IsValidForm =  validFormInfo1 && validFormInfo2;
        }

        /// <summary>
        /// An empty slot always passes. A slot with any text must have all five fields filled and
        /// its choice set to RADIO_VALUE_ONE. For example, entering only a transporter name makes
        /// that slot, and so the form, invalid.
        /// </summary>
        private bool IsInfoValid(TransportationInfo info, string toTransport)
        {
            var isRequired = IsInfoRequired(info);
           
            var fieldsAreFilled =
                !string.IsNullOrWhiteSpace(info.Transporter) &&
                !string.IsNullOrWhiteSpace(info.CarcassDescription) &&
                !string.IsNullOrWhiteSpace(info.Destination) &&
                !string.IsNullOrWhiteSpace(info.TagHolderPhoneNumber) &&
                !string.IsNullOrWhiteSpace(info.TransporterPhoneNumber) &&
                (toTransport == MagicValues.RADIO_VALUE_ONE);
                
            return (!isRequired || fieldsAreFilled);
        }

        /// <summary>
        /// A slot counts as started once any one of its five text fields holds non-whitespace text.
        /// </summary>
        private bool IsInfoRequired(TransportationInfo info)
        {
            return (!string.IsNullOrWhiteSpace(info.Transporter) ||
                    !string.IsNullOrWhiteSpace(info.CarcassDescription) ||
                    !string.IsNullOrWhiteSpace(info.Destination) ||
                    !string.IsNullOrWhiteSpace(info.TagHolderPhoneNumber) ||
                    !string.IsNullOrWhiteSpace(info.TransporterPhoneNumber));
        }

        public TransportationInfo CurrentTransportationInfo
        {
            get => _currentTransportationInfo;
            set => SetProperty(ref _currentTransportationInfo, value);
        }

        public TransportationInfo SecondTransportationInfo
        {
            get => _secondTransportationInfo;
            set => SetProperty(ref _secondTransportationInfo, value);
        }

        public bool IsValidForm
        {
            get => _isValidForm;
            set => SetProperty(ref _isValidForm, value);
        }
    }
}
