/*
 * Declares the on-device storage contract for customer data: inserting and updating customers,
 * finding tags, tag responses and hunted GMUs, and creating or dropping the customer tables. Table
 * and store management members are synchronous, while record reads and writes return Tasks.
 */
using GARLEREX.HuntTag.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GARLEREX.HuntTag.Data;

public interface ICustomerData
{
   void RunCustomerInitialization();

   Task<int> InsertCustomerAndDependentsAsync(
           Customer customer);

   Task<int> UpdateCustomerAsync(
           Customer customer);

   Task<Customer> FindParentCustomerAsync();
   Task<Customer> FindCustomerAsync(int id);

   Task<List<Tag>> FindTagsAsync();
   Task<Tag> FindTagAsync(string id);

   void DropCustomerTables(bool reset);
   void CreateCustomerTables();

   Task DeleteTagsAsync();
   Task DeleteLicensesAsync();

   Task SaveTagResponse(TagResponse tagResponse);
   Task DeleteTransportationInfo(TagResponse tagResponse);
   Task SaveTagGMUSHuntag(string tagId, List<GMUHunted> newGMUSHunted);

   Task<TagResponse> FindTagResponseAsync(string tagResponseId);
   Task<List<GMUHunted>> FindGMUSHuntedAsync(string tagResponseId);

   Task<List<TagResponse>> TagsToUpload(Customer customer);

   /// <summary>
   /// Synchronous here, while ICustomerApi's RecreateDataStore and CreateDataStore take the same
   /// int argument and return a Task.
   /// </summary>
   void RecreateDataStore(
           int databaseCustomerId);

   void CreateDataStore(
           int databaseCustomerId);

   Task UpdateTag(
           Tag tag);

   Task<List<OTCArcheryWeaponCode>> FindOTCArcheryWeaponCodes();
}
