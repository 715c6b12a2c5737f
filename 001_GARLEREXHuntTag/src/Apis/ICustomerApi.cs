/*
 * Declares the app-side contract for a customer and its tags: fetching a customer, reading tags,
 * recording a TagResponse per tag and uploading pending responses. Every member except
 * CustomerChanged returns a Task for callers to await.
 */
using GARLEREX.HuntTag.Models;
using GARLEREX.Shared.HuntTagApp.RequestResponse;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GARLEREX.HuntTag.Apis;

public interface ICustomerApi
{
   /// <summary>
   /// Raised when a customer downloaded from the service has been stored on the device.
   /// </summary>
   event EventHandler<bool> CustomerChanged;

   Task RecreateDataStore(int customerId);
   Task CreateDataStore(int customerId);

   Task<Customer> RetrieveCustomerAsync(int id);
   Task<Customer> GetCustomerAsync();
   /// <summary>
   /// Overload of the parameterless form that picks the customer by int id.
   /// </summary>
   Task<Customer> GetCustomerAsync(int id);

   Task<List<Tag>> GetTagsAsync();
   Task<Tag> GetTagAsync(string id);

   Task DeleteTagsAsync();
   Task DeleteLicensesAsync();
   Task SaveTagResponse(TagResponse tagResponse);
   Task ClearTransportationInfo(TagResponse tagResponse);
   Task TagIsAppliedOrQuestionnaireAnswered(TagResponse tagResponse, Tag tag);
   Task TransportationInformationConfirmed(TagResponse tagResponse, Tag tag);
   /// <summary>
   /// Takes no arguments, unlike ICustomerService&lt;T&gt;.UploadTagResponse, which sends one
   /// TagResponse and reports a bool.
   /// </summary>
   Task UploadTagResponses();

   Task<TagResponse> FindTagResponseAsync(string id);
   Task<List<GMUHunted>> FindGMUSHuntedAsync(string id);
   Task SaveTagGMUSHuntag(string tagId, List<GMUHunted> gmusHunted);

   /// <summary>
   /// Uses the same request and response types as
   /// ICustomerService&lt;T&gt;.AuthenticateCognitoUser.
   /// </summary>
   Task<CustomerAuthenticationResponse> AuthenticateCustomer(
       CognitoAuthenticationRequest cognitoAuthenticationRequest);

   Task<List<OTCArcheryWeaponCode>> FindOTCArcheryWeaponCodes();

   Task ForceRetrievingCustomerAsync();
}
