/*
 * Loads a tag, its stored response and the customer's identification for a read-only confirmation
 * of transportation records. The first stored record is exposed as CurrentTransportationInfo and
 * the second, when present, as SecondTransportationInfo.
 */
using System.Linq;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;

namespace GARLEREX.HuntTag.ViewModels
{
    public class TransportationReviewViewModel : CustomerBaseViewModel
    {
        private TransportationInfo _currentTransportationInfo;
        private TransportationInfo _secondTransportationInfo;
       
        private string _confirmationMessage;
       
        /// <summary>
        /// Precondition: a response exists for tagId, since its TransportationInfo is read without
        /// a null check.
        /// </summary>
        public async Task SetupReview(string tagId)
        {
            var tag = await App.CustomerApi.GetTagAsync(tagId);

            CurrentTagDetails = new TagDetailsViewModel(tag);

            CurrentTagResponse = await App.CustomerApi.FindTagResponseAsync(tagId);
        
            HuntSeason = FormatHuntSeason();
            AbbreviatedHuntSeason = FormatAbbreviatedHuntSeason();
            ConfirmationMessage = AppResources.ConfirmTransportationForm;
            
            var customer = await App.CustomerApi.GetCustomerAsync(CurrentTagDetails.Tag.CustomerId);
            TagCustomerIdentification =  new CustomerIdentificationViewModel(customer, PopulateAddress(customer), tag);

            // With no stored records both properties keep their earlier values, and with one
            // record SecondTransportationInfo is not set.
            if (CurrentTagResponse.TransportationInfo is not null)
            {
                if (CurrentTagResponse.TransportationInfo.Count > 0)
                {
                    CurrentTransportationInfo = CurrentTagResponse.TransportationInfo.FirstOrDefault();
                    if (CurrentTagResponse.TransportationInfo.Count > 1)
                    {
                        SecondTransportationInfo = CurrentTagResponse.TransportationInfo.Skip(1).FirstOrDefault();
                    }

                    // The response is trimmed to the first two records, so saving it from this
                    // screen can never store more than two.
                    // To prevent Saving more than 2 items in the response.
                    CurrentTagResponse.TransportationInfo = CurrentTagResponse.TransportationInfo.Take(2).ToList();
                }
            }
           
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

        /// <summary>
        /// The same response object loaded in SetupReview, including its trimmed record list.
        /// </summary>
        public TagResponse TagResponse => CurrentTagResponse;

        public string ConfirmationMessage
        {
            get => _confirmationMessage;
            set => SetProperty(ref _confirmationMessage, value);
        }
    }
}
