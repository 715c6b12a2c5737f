/*
 * Exercises the CustomerData store and UpgradeManager through their public calls. The tests cover
 * storing a customer with dependents and reading them back, flagging tags deleted across repeated
 * downloads, the upload queue, and a schema upgrade run twice. Each test works on its own customer
 * id (9101, 9201, 9301, 9401), so their rows stay apart in the shared store. NewStore boots the
 * device session before it creates the store, and the store tests call it before inserting
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Data;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.Tests.Device;
using SQLite;
using Xunit;

namespace GARLEREX.Tests.App
{
    /// <summary>
    /// Tests in the xUnit collection App never run in parallel with each other, so tests that touch
    /// the shared App and device session run one at a time.
    /// </summary>
    [Collection("App")]
    public class CustomerDataTests
    {
        /// <summary>
        /// Child ids derive from the customer id. For 9101 with tags T-1 and T-2, the address and
        /// license get Id 91010 and the GMUs get 910100 and 910101 (id * 100 + tag position). Every
        /// tag is an Elk draw hunt open from yesterday to six days ahead, and the license runs from
        /// ten days ago to 300 days ahead.
        /// </summary>
        private static Customer NewCustomer(int id, params string[] tagIds) => new Customer
        {
            Id = id,
            FirstName = "Pat",
            LastName = "Hunter",
            Addresses = { new Address { Id = id * 10, CustomerId = id, Street1 = "1 Main St", City = "Flagstaff", StateName = "Arizona", StateCode = "AZ", ZipCode = "86001" } },
            Licenses = { new License { Id = id * 10, CustomerId = id, LicenseNumber = "L-" + id, EffectiveFromDate = DateTime.Today.AddDays(-10), EffectiveToDate = DateTime.Today.AddDays(300) } },
            Tags = tagIds.Select((tagId, i) => new Tag
            {
                Id = tagId,
                CustomerId = id,
                Species = "Elk",
                IsDrawHunt = true,
                HuntNumber = "1001",
                DrawTagId = 7,
                LegalHunt1StartDate = DateTime.Today.AddDays(-1),
                LegalHunt1EndDate = DateTime.Today.AddDays(6),
                GMUS = { new GMU { Id = id * 100 + i, TagId = tagId, UnitVariantId = id * 100 + i, UnitVariantCode = "6A" } }
            }).ToList()
        };

        /// <summary>
        /// Boots the session before constructing the store, then calls CreateDataStore with the
        /// customer id, so each test starts with an opened store for that customer.
        /// </summary>
        private static CustomerData NewStore(int customerId)
        {
            DeviceSession.Boot();
            var store = new CustomerData();
            store.CreateDataStore(customerId);
            return store;
        }

        [Fact]
        public async Task StoresACustomerWithDependentsAndReadsThemBackWithChildren()
        {
            var store = NewStore(9101);
            var holder = NewCustomer(9101, "T-1", "T-2");
            var dependent = NewCustomer(9102, "T-3");
            holder.Dependents.Add(dependent);

            // One call stores the holder, the dependent and all their addresses, licenses, tags
            // and GMUs.
            await store.InsertCustomerAndDependentsAsync(holder);

            var read = await store.FindCustomerAsync(9101);
            Assert.Equal("Pat Hunter", read.FullName());
            Assert.Equal("1 Main St, Flagstaff, AZ 86001", read.Addresses.Single().FullAddress());
            Assert.Equal("L-9101", read.Licenses.Single().LicenseNumber);
            Assert.Equal(new[] { "T-1", "T-2" }, read.Tags.Select(t => t.Id).OrderBy(t => t));
            Assert.Equal(9102, read.Dependents.Single().Id);
            // T-3 belongs to the dependent, so FindTagAsync also reaches dependents' tags, with
            // their GMUs loaded.
            Assert.Equal("6A", (await store.FindTagAsync("T-3")).GMUS.Single().UnitVariantCode);
            Assert.Equal(9101, (await store.FindParentCustomerAsync()).Id);
            // Three tags: T-1 and T-2 of the holder plus T-3 of the dependent.
            Assert.Equal(3, (await store.FindTagsAsync()).Count);
        }

        [Fact]
        public async Task TheFirstReadOnTheMainThreadOpensTheStoreBeforeItQueries()
        {
            DeviceSession.Boot();
            // Unlike NewStore, CreateDataStore is never called here, so the query alone has to
            // open the store.
            var store = new CustomerData();

            Assert.NotNull(await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => store.FindTagsAsync()));
        }

        [Fact]
        public async Task ADownloadWithoutATagMarksItDeletedAndBringsItBack()
        {
            var store = NewStore(9201);
            await store.InsertCustomerAndDependentsAsync(NewCustomer(9201, "D-1", "D-2"));

            // The second download leaves out D-2; its row stays and is only flagged IsDeleted, so
            // FindTagAsync still returns it.
            await store.InsertCustomerAndDependentsAsync(NewCustomer(9201, "D-1"));
            Assert.True((await store.FindTagAsync("D-2")).IsDeleted);
            Assert.False((await store.FindTagAsync("D-1")).IsDeleted);

            // Sending D-2 again clears the flag on the same row.
            await store.InsertCustomerAndDependentsAsync(NewCustomer(9201, "D-1", "D-2"));
            Assert.False((await store.FindTagAsync("D-2")).IsDeleted);
        }

        [Fact]
        public async Task ACustomerSentWithoutDependentsIsStillUpdated()
        {
            var store = NewStore(9401);
            await store.InsertCustomerAndDependentsAsync(NewCustomer(9401, "N-1"));

            var again = NewCustomer(9401, "N-1");
            again.FirstName = "Sam";
            // Null rather than an empty list, so the insert has to cope with a missing Dependents
            // collection.
            again.Dependents = null;
            await store.InsertCustomerAndDependentsAsync(again);
            Assert.Equal("Sam", (await store.FindCustomerAsync(9401)).FirstName);
        }

        [Fact]
        public async Task OnlyReadyTagResponsesAreQueuedForUpload()
        {
            var store = NewStore(9301);
            var customer = NewCustomer(9301, "U-1", "U-2", "U-3");
            await store.InsertCustomerAndDependentsAsync(customer);

            // KillUnitId 930100 is 9301 * 100, the GMU id that NewCustomer gave U-1.
            await store.SaveTagResponse(new TagResponse { Id = "U-1", IsTagAppliedOrQuestionnaireAnswered = true, IsTagResponseReadyToUpload = true, KillUnitId = 9301 * 100, TaggingInstructionsConfirmedOn = DateTime.Now });
            // Answered but not ready to upload, so U-2 must stay out of the queue.
            await store.SaveTagResponse(new TagResponse { Id = "U-2", IsTagAppliedOrQuestionnaireAnswered = true, IsTagResponseReadyToUpload = false });
            // Already uploaded, yet expected in the queue again because its transportation
            // information is ready.
            await store.SaveTagResponse(new TagResponse
            {
                Id = "U-3",
                IsUploaded = true,
                IsTransportationInformationReadyToUpload = true,
                TransportationInfo = new List<TransportationInfo> { new TransportationInfo { Id = Guid.NewGuid(), TagResponseId = "U-3", Order = 1, Transporter = "Sam" } }
            });

            var queued = await store.TagsToUpload(await store.FindCustomerAsync(9301));
            Assert.Equal(new[] { "U-1", "U-3" }, queued.Select(t => t.Id).OrderBy(t => t));
            // Saving the response also stores its transportation rows, which FindTagResponseAsync
            // reads back here.
            Assert.Equal("Sam", (await store.FindTagResponseAsync("U-3")).TransportationInfo.Single().Transporter);
        }

        [Fact]
        public async Task UpgradesAddMissingColumnsOnce()
        {
            DeviceSession.Boot();
            // A fresh file under the device root, named by a new Guid, so the hand-made Tag table
            // cannot already have an IsDeleted column.
            var file = System.IO.Path.Combine(DeviceSession.Root, Guid.NewGuid() + ".db3");
            var connection = new SQLiteAsyncConnection(file);
            // Only Id and CustomerId, which leaves IsDeleted for the upgrade to add.
            await connection.ExecuteAsync("CREATE TABLE Tag (Id varchar primary key, CustomerId integer)");
            var upgrades = new UpgradeManager(connection);

            await upgrades.Add_Tag_IsDeleted();
            // The second run must find the column and add nothing; Assert.Single then requires
            // exactly one IsDeleted column.
            await upgrades.Add_Tag_IsDeleted();

            var columns = await connection.GetTableInfoAsync("Tag");
            Assert.Single(columns, c => c.Name == nameof(Tag.IsDeleted));
            await connection.CloseAsync();
        }
    }
}
