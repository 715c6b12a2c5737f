using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SQLite;
using AutoMapper;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using GARLEREX.Library.Helpers;
using Xamarin.Forms;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Models;
using System.Threading.Tasks;
using System.Security.Cryptography;
using GARLEREX.HuntTag.Helpers;
using System.Text.Json.Serialization;
using SQLiteNetExtensionsAsync.Extensions;
using GARLEREX.HuntTag.Settings;
using GARLEREX.Library.Diagnostics;

namespace GARLEREX.HuntTag.Data
{
    public class CustomerData : ICustomerData
    {
        private SQLiteAsyncConnection database;
        private string databaseFilename;

        public CustomerData()
        {
            // The store reports itself unavailable while this flag is true. The finally block
            // clears it on every path.
            App.ResettingDataStore = true;

            var mc = new MethodContext(logger: null, true, ".ctor");

            try
            {
                // Wait for the caller to setup the database in a delayed fashion:
                //  - The database should not be setup in another object's constructor within the GARLEREX.HuntTag project
                //  - My main concern was setting up the database and sqlite in static variables.
                //  - This variable is for the main data store and another separate logging data store.
                //  - Two or more threads can access the static variable which could cause problems.
            }
            catch
            {
                throw;
            }
            finally
            {
                App.ResettingDataStore = false;
                mc.End("CustomerData Initialization");
            }
        }
        
        // ******************************************* //
        // Create Database Tables for HuntTAG Objects //
        // ******************************************* //
        #region Create Database Tables For HuntTAG Objects
        private SQLiteAsyncConnection Current => GetDatabaseConnection();

        private SQLiteAsyncConnection GetDatabaseConnection()
        {
            if (database == null) {
                // Initialize builds the file name from App.DatabaseCustomerId. That value has to
                // be copied from the current customer before initialization starts, so that the
                // right customer's file is opened.
                App.DatabaseCustomerId = App.CurrentCustomerId;
                RunCustomerInitialization();
            }
            
            return database;
        }

        public void RunCustomerInitialization() {
            // Run the Initialize which creates the DB and all the
            // tables needed to operate
            if (MainThread.IsMainThread)
            {
                // Initialize blocks on .Result and .Wait(). When it is called on the main thread,
                // it is moved onto a worker task so those waits do not run on the UI thread. The
                // caller waits for that task, so the connection is set when it returns.
                Task.Factory.StartNew(() =>
                {
                    Initialize();
                }).Wait();
            }
            else
            {  
                Initialize();
            }
        }
        
        /// <summary>
        /// Every public data method checks this property first. While it is false, those methods
        /// return an empty list, null, 0 or nothing, and they do not touch the database.
        /// </summary>
        public bool IsDataStoreAvailable =>
            // If we are not performing a reset then allow access
            // If we are resetting it's copying the database, unavailable
            // until it's done.
            ! App.ResettingDataStore; 

        public void RecreateDataStore(int databaseCustomerId) {
            // The flag is set before the old connection is closed, so other calls back off during
            // the switch. The finally block clears the flag even when the recreation fails. A
            // failure is only logged and is not rethrown.
            App.ResettingDataStore = true;
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(RecreateDataStore));

            try
            {
                App.DatabaseCustomerId = databaseCustomerId;

                // Reading Current here can set up a connection if none exists yet. That connection
                // is then closed at once, before the connection for the given customer is opened.
                Current.CloseAsync().GetAwaiter().GetResult();

                // Get absolute path to database file.
                var dbFilename = StorageHelper.GetLocalDatabaseFilename(databaseCustomerId);
                var logDbFilename = StorageHelper.GetLocalLogDatabaseFilename();
                
                App.AppLogger.LogInformation<CustomerData>("Database Filename: " + dbFilename);
                App.AppLogger.LogInformation<CustomerData>("Log Database Filename: " + logDbFilename);

                // When true, all queries will be faster because they will not need
                // to perform a file-system type check or a mutex lock or unlock (or both).
                database = new SQLiteAsyncConnection(dbFilename, storeDateTimeAsTicks: true);

                CreateCustomerTables();
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex, "Recreating the database failed.");
            }
            finally
            {
                App.ResettingDataStore = false;
                mc.End("Complete");
            }
        }

        public void CreateDataStore(int databaseCustomerId) {
            App.ResettingDataStore = true;
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(CreateDataStore));

            try
            {
                App.DatabaseCustomerId = databaseCustomerId;

                Current.CloseAsync().GetAwaiter().GetResult();

                // Get absolute path to database file.
                var dbFilename = StorageHelper.GetLocalDatabaseFilename(databaseCustomerId);

                // The existing file is deleted before the new connection is opened, so the store
                // starts empty. Rebuilding it is the job of the drop and create steps that follow.
                FileHelper.DeleteDatabase(dbFilename);

                // Get absolute path to database file.
                var logDbFilename = StorageHelper.GetLocalLogDatabaseFilename();
                
                App.AppLogger.LogInformation<CustomerData>("Database Filename: " + dbFilename);
                App.AppLogger.LogInformation<CustomerData>("Log Database Filename: " + logDbFilename);

                // When true, all queries will be faster because they will not need
                // to perform a file-system type check or a mutex lock or unlock (or both).
                database = new SQLiteAsyncConnection(dbFilename, storeDateTimeAsTicks: true);

                // Passing reset true is what makes the drops below actually run. The tables are
                // then created again in their required order.
                DropCustomerTables(true);
                CreateCustomerTables();
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex, "Recreating the database failed.");
            }
            finally
            {
                App.ResettingDataStore = false;
                mc.End("Complete");
            }
        }

        public void CreateCustomerTables() {
            try {
                // Do not change the order these were created.
                // It will cause a database connection to fail 
                // a foreign key constraint.
                Task.Run(async () => // <- marked async
                        await Current.CreateTablesAsync<
                        GMUHunted,
                        TransportationInfo,
                        SpeciesClass,
                        SubSpecies,
                        GMU>()).Wait();

                Task.Run(async () => // <- marked async
                        await Current.CreateTablesAsync<
                        Address,
                        License,
                        Tag,
                        TagResponse,
                        OTCArcheryWeaponCode>()).Wait();

                // Customer is created after all the tables listed above have been created.
                Task.Run(async () => {
                    await Current.CreateTableAsync<Customer>()
                        .ContinueWith(t => LogTableCreated("Customer"));
                }).Wait();
                                
                // Indexes are created last, because each one needs its table to exist already.
                Task.Run(async () => {
                    await CreateIndexes();
                }).Wait();
            }
            catch(Exception ex) {
                // A failure while creating tables is only written to the console. The caller is
                // not told, and it continues as if the tables exist.
                LoggingHelper.ConsoleWriteLine("CreateCustomerTables Failed - Database Filename: " + databaseFilename + ". Exception: " + GeneralHelper.NewtonsoftJsonStringify(ex));
            }
        }

        public void DropCustomerTables(bool reset) {
            try {
                if (reset) {
                    // Do not change the order these were dropped.
                    // It will cause a database connection to fail 
                    // a foreign key constraint.
                    Task.Run(async () => {
                        await Current.DropTableAsync<GMUHunted>()
                            .ContinueWith(t => LogTableDropped("GMUHunted"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<TransportationInfo>()
                            .ContinueWith(t => LogTableDropped("TransportationInfo"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<SpeciesClass>()
                            .ContinueWith(t => LogTableDropped("SpeciesClass"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<SubSpecies>()
                            .ContinueWith(t => LogTableDropped("SubSpecies"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<GMU>()
                            .ContinueWith(t => LogTableDropped("GMU"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<Address>()
                            .ContinueWith(t => LogTableDropped("Address"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<License>()
                            .ContinueWith(t => LogTableDropped("License"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<Tag>()
                            .ContinueWith(t => LogTableDropped("Tag"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<TagResponse>()
                            .ContinueWith(t => LogTableDropped("TagResponse"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<OTCArcheryWeaponCode>()
                            .ContinueWith(t => LogTableDropped("OTCArcheryWeaponCode"));
                    }).Wait();
                    Task.Run(async () => {
                        await Current.DropTableAsync<Customer>()
                            .ContinueWith(t => LogTableDropped("Customer"));
                    }).Wait();

                }   // end if (reset)
            }
            catch(Exception ex) {
                LoggingHelper.ConsoleWriteLine("DropCustomerTables Failed - Database Filename: " + databaseFilename + ". Exception: " + GeneralHelper.NewtonsoftJsonStringify(ex));
            }
        }
        #endregion Create Database Tables For HuntTAG Objects

        // ********************* //
        // Tag Upload Processing //
        // ********************* //
        #region Tag Upload Processing (TagsToUpload)
        public async Task<List<TagResponse>> TagsToUpload(Customer customer) {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(TagsToUpload));

            try
            {
                // When the store is busy the result is an empty list. After a handled SQLite error
                // the result is null.
                if (!IsDataStoreAvailable) return new List<TagResponse>();

                // Selecting TagResponses that are ready to go and have completed
                // validation and other activities.
                var tagsToUpload = new List<TagResponse>();
                await GetUploadTagsFromCustomer(customer, tagsToUpload);

                if (customer?.Dependents != null)
                {
                    foreach (var cust in customer.Dependents)
                    {
                        await GetUploadTagsFromCustomer(cust, tagsToUpload);
                    }
                }

                return tagsToUpload;
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        "Identifying the Tags to Upload Failed. CustomerId: {CustomerId}. Exception Was NOT Handled.",
                        customer.Id);

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex,
                        "Identifying the Tags to Upload Failed. CustomerId: {CustomerId}. Exception Was Handled",
                        customer.Id);
                }

                return null;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex: ex,
                    "Identifying the Tags to Upload Failed. CustomerId: {CustomerId}. Exception Was NOT Handled.",
                    customer.Id);

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }


        #endregion Tag Upload Processing (TagsToUpload)


        // ************************* //
        // TagResponses and Sub Tables//
        // ************************* //
        #region TagResponses And Sub Tables
        /// <summary>
        /// Replaces the GMUHunted entries saved for a tag with the
        /// new list.
        /// </summary>
        /// <param name="tagId">The tag the GMUHunted entries belong to.</param>
        /// <param name="newGMUSHunted">The GMUHunted entries to save.</param>
        public async Task SaveTagGMUSHuntag(string tagId, List<GMUHunted> newGMUSHunted) {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(SaveTagGMUSHuntag));

            try
            {
                if (!IsDataStoreAvailable) return;

                // The GMUHunted rows for the tag are replaced completely. All the saved rows are
                // deleted and then the new list is inserted. Rows left out of the new list do not
                // survive.
                var hunteds = await Current.GetAllWithChildrenAsync<GMUHunted>(gh=>gh.TagId == tagId, recursive: true);
                if (hunteds.Count > 0)
                {
                    foreach (var h in hunteds)
                    {
                        await Current.DeleteAsync(h);
                    }
                }
                // For GMU Hunteds, I want to insert from scratch everytime
                // the user goes through here.
                await Current.InsertAllAsync(newGMUSHunted);
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        "The save of the Tag Reponse GMUHunted Failed. Exception Was NOT Handled. CustomerId: {CustomerId}, TagId: {tagId}, Exception: {Exception}",
                        App.CurrentCustomerId, tagId, ex);

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        "The save of the Tag Reponse GMUHunted Failed. Exception Was Handled. CustomerId: {CustomerId}, TagId: {tagId}, Exception: {Exception}",
                        App.CurrentCustomerId, tagId, ex);
                }

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex: ex, 
                    "The save of the Tag Reponse GMUHunted Failed. Exception Was NOT Handled. CustomerId: {CustomerId}, TagId: {tagId}, Exception: {Exception}",
                    App.CurrentCustomerId, tagId, ex);

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion TagResponses And Sub Tables

        // *********** //
        // TagResponse //
        // *********** //
        #region TagResponse
        /// <summary>
        /// Saves the tag response together with its transportation
        /// information, replacing what was saved before.
        /// </summary>
        /// <param name="tagResponse">The tag response to save.</param>
        public async Task SaveTagResponse(TagResponse tagResponse)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(SaveTagResponse));

            try
            {
                if (!IsDataStoreAvailable) return;

                // First delete any transportation info which exists for the 
                // tag.
                await DeleteTransportationInfo(tagResponse);

                // Changed on 04/04/2022 with new database layout.
                if (tagResponse.TransportationInfo != null) {
                    // Description of the database structure.
                    //
                    // TagResponse has TransportationInfo. (one to many)
                    //  - TransportationInfo has Address. (optional one to one)
                    //  - TransportationInfo has Location. (optional one to one)
                    
                    // The method below will also save the TagResponse, Location and Address.
                    await Current.InsertOrReplaceAllWithChildrenAsync(tagResponse.TransportationInfo, recursive: true);
                }

                // Changed on 04/04/2022 with new database layout.
                // Save the Tag Response.
                await Current.InsertOrReplaceAsync(tagResponse);
                
                // Changed on 04/04/2022 with new database layout.
                // Save the Tag Response.
                await Current.UpdateWithChildrenAsync(tagResponse);

                // I am not sure this would be used after releasing to the app.
                // This is a reports use.
                await Current.FindWithChildrenAsync<Tag>(tagResponse.Id, recursive: true);
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        "The save of the Tag Reponse Failed. Exception Was NOT Handled. CustomerId: {CustomerId}, TagResponseId: {tagResponse.Id}, Exception: {Exception}",
                        App.CurrentCustomerId, tagResponse.Id, ex);

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        "The save of the Tag Reponse Failed. Exception Was Handled. CustomerId: {CustomerId}, TagResponseId: {tagResponse.Id}, Exception: {Exception}",
                        App.CurrentCustomerId, tagResponse.Id, ex);
                }

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex: ex, 
                    "The save of the Tag Reponse Failed. Exception Was NOT Handled. CustomerId: {CustomerId}, TagResponseId: {tagResponse.Id}, Exception: {Exception}",
                    App.CurrentCustomerId, tagResponse.Id, ex);

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion TagResponse

        // **************** //
        // TransportionInfo //
        // **************** //
        #region TransportationInfo
        /// <summary>
        /// Deletes all transportation info saved for the tag response.
        /// </summary>
        /// <param name="tagResponse">The tag response whose transportation info is removed.</param>
        public async Task DeleteTransportationInfo(TagResponse tagResponse)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(DeleteTransportationInfo));

            try
            {
                try
                {
                    if (!IsDataStoreAvailable) return;

                    // Changed on 04/04/2022 with new database layout.
                    // First get all transportation info for the tag.
                    var tis = await Current.GetAllWithChildrenAsync<TransportationInfo>(ti => ti.TagResponseId == tagResponse.Id, recursive: true);

                    // Every transportation row for the response is deleted, whatever it contains,
                    // so that no partial set is left behind.
                    if (tis.Count > 0)
                    {
                        // Now delete all transportation info as they don't necessarily match up
                        // for every response. I do this blindly as there are cases where deleting
                        // a tag only would leave out information from a transport when an online
                        // permit has been canceled.
                        foreach (var ti in tis)
                        {
                            await Current.DeleteAsync(ti);
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    if (ExceptionNotHandled(ex))
                    {
                        App.AppLogger.LogError<CustomerData>(ex: ex, 
                            $"Clearing TransportationInfo In The Database Failed. Exception Was NOT Handled. CustomerId: {App.CurrentCustomerId}, TagResponseId: {tagResponse.Id}"
                        );

                        // Raise the exception.
                        throw;
                    }
                    else
                    {
                        App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                            $"Clearing TransportationInfo In The Database Failed. Exception Was Handled. CustomerId: {App.CurrentCustomerId}, TagResponseId: {tagResponse.Id}"
                        );
                    }

                    await Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                            $"Clearing TransportationInfo In The Database Failed. Exception Was NOT Handled. CustomerId: {App.CurrentCustomerId}, TagResponseId: {tagResponse.Id}"
                        );

                    // Always throw for general exceptions.
                    throw;
                }
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion TransportationInfo

        // *** //
        // Tag //
        // *** //
        #region Tag
        /// <summary>
        /// Updates a saved tag.
        /// </summary>
        /// <param name="tag">The tag to update.</param>
        /// <returns></returns>
        public async Task UpdateTag(Tag tag)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(UpdateTag));

            try
            {
                if (!IsDataStoreAvailable) return;

                // For tags, no need to insert if it doesn't exist, the use would
                // add a new tag instead of patching up one that doesn't exists.
                await Current.UpdateAsync(tag);
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        $"The save of the Tag Failed. Exception Was NOT Handled. CustomerId: {App.CurrentCustomerId}, TagId: {tag.Id}"
                    );

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        $"The save of the Tag Failed. Exception Was Handled. CustomerId: {App.CurrentCustomerId}, TagId: {tag.Id}"
                    );
                }

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex: ex, 
                    $"The save of the Tag Failed. Exception Was NOT Handled. CustomerId: {App.CurrentCustomerId}, TagId: {tag.Id}"
                );

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion Tag

        // ************************************** //
        // TagResponse, GMUHunted, Tag Extensions //
        // ************************************** //
        #region TagResponse, GMUHunted, Tag Extensions
        /// <summary>
        /// Finds the tag response with its children.
        /// </summary>
        /// <param name="tagResponseId">The id of the tag response.</param>
        /// <returns>A tag response model</returns>
        public async Task<TagResponse> FindTagResponseAsync(string tagResponseId)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(FindTagResponseAsync));

            try
            {
                if (!IsDataStoreAvailable) return null;
            
                // A null result means either that nothing was found or that a handled SQLite error
                // occurred. Callers cannot tell the two apart.
                return await Current.FindWithChildrenAsync<TagResponse>(tagResponseId, recursive: true);
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        "FindTagResponseAsync Failed. Exception Was NOT Handled. Database Filename: {DatabaseFilename}",
                        databaseFilename);
                    
                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        "FindTagResponseAsync Failed. Exception Was Handled. Database Filename: {DatabaseFilename}",
                        databaseFilename);
                }

                // Not found.
                return null;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex: ex, 
                    "FindTagResponseAsync Failed. Exception Was NOT Handled. Database Filename: {DatabaseFilename}",
                    databaseFilename);

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }

        /// <summary>
        /// Find all the listed GMUHunted Children for a Tag.
        /// </summary>
        /// <param name="id">The tag id to find GMUHunts for.</param>
        /// <returns>A list of GMUHunted Children.</returns>
        public async Task<List<GMUHunted>> FindGMUSHuntedAsync(string id)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(FindGMUSHuntedAsync));

            try
            {
                if (!IsDataStoreAvailable) return new List<GMUHunted>();
        
                // Get all the Hunteds for the tag.
                string sql = "select * from GMUHunted where TagId = ?";
                // The id is passed as a parameter rather than joined into the SQL text.
                return await Current.QueryAsync<GMUHunted>(sql, id);
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        "{Method} Failed. Exception Was NOT Handled. Database Filename: {databaseFilename}",
                        nameof(FindGMUSHuntedAsync), databaseFilename);
                    
                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        "{Method} Failed. Exception Was Handled. Database Filename: {databaseFilename}",
                        nameof(FindGMUSHuntedAsync), databaseFilename);
                }

                // Return empty list.
                return new List<GMUHunted>();
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex: ex, 
                    "{Method} Failed. Exception Was NOT Handled. Database Filename: {databaseFilename}",
                    nameof(FindGMUSHuntedAsync), databaseFilename);

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion TagResponse, GMUHunted, Tag Extensions

        // ************************* //
        // Tag Database Manipulation //
        // ************************* //
        #region Tag Database Manipulation
        /// <summary>
        /// Finds the collection of tags.
        /// </summary>
        /// <returns>A list of tag models.</returns>
        public async Task<List<Tag>> FindTagsAsync()
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(FindTagsAsync));

            try
            {
                if (!IsDataStoreAvailable) return new List<Tag>();

                return await Current.GetAllWithChildrenAsync<Tag>();
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<Tag>(ex: ex, 
                        $"Exception In {nameof(FindTagsAsync)}. Exception Was NOT Handled.");

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<Tag>(ex: ex, 
                        $"Exception In {nameof(FindTagsAsync)}. Exception Was Handled.");
                }

                return new List<Tag>();
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<Tag>(ex: ex, 
                    $"Exception In {nameof(FindTagsAsync)}. Exception Was NOT Handled.");

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }


        /// <summary>
        /// Finds the specific Tag by ID.
        /// </summary>
        /// <param name="id">The unique ID.</param>
        /// <returns>Returns a Tag Model.</returns>
        public async Task<Tag> FindTagAsync(string id)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(FindTagAsync));

            try
            {
                if (!IsDataStoreAvailable) return null;
            
                return await Current.GetWithChildrenAsync<Tag>(id, recursive: true);
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<Tag>(ex: ex, 
                        $"Exception In {nameof(FindTagAsync)}. Exception Was NOT Handled.");

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<Tag>(ex: ex, 
                        $"Exception In {nameof(FindTagAsync)}. Exception Was Handled.");
                }

                // Not found.
                return null;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<Tag>(ex: ex, 
                    $"Exception In {nameof(FindTagAsync)}. Exception Was NOT Handled.");

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }

        public async Task DeleteTagsAsync()
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(DeleteTagsAsync));

            try
            {
                if (!IsDataStoreAvailable) return;
            
                // Drop the tags and recreate the table. This process occurs during
                // login and we want to make sure we load fresh data every time.
                await Current.DropTableAsync<Tag>().ContinueWith(t => {
                      App.AppLogger.LogDebug<ICustomerData>("Tag Table Dropped");
                }).ContinueWith(async t => {
                    await Current.CreateTableAsync<Tag>()
                        .ContinueWith(task => {
                              App.AppLogger.LogDebug<ICustomerData>("Tag Table Created");
                        });
                }).Unwrap();
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<Tag>(ex: ex, 
                        $"Exception In {nameof(DeleteTagsAsync)}. Exception Was NOT Handled.");

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<Tag>(ex: ex, 
                        $"Exception In {nameof(DeleteTagsAsync)}. Exception Was Handled.");
                }

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<Tag>(ex: ex, 
                    $"Exception In {nameof(DeleteTagsAsync)}. Exception Was NOT Handled.");

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion Tag Database Manipulation

        // ******************************* //
        // Customer Database Manipulation //
        // ******************************* //
        #region Customer Database Manipulation
        /// <summary>
        /// Finds the customer that has no parent customer.
        /// </summary>
        /// <returns>A customer model</returns>
        public async Task<Customer> FindParentCustomerAsync()
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(FindParentCustomerAsync));

            try
            {
                if (!IsDataStoreAvailable) return null;

                var customers = await Current.GetAllWithChildrenAsync<Customer>(recursive: true);
                // The parent is the first customer whose ParentCustomer is null. If several
                // customers match, which one is returned depends on the order of the query
                // results.
                return customers?.Where(c => c.ParentCustomer == null).FirstOrDefault();
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        "FindParentCustomerAsync Failed. Exception Was NOT Handled. Database Filename: {DatabaseFilename}",
                        databaseFilename);

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        "FindParentCustomerAsync Failed. Exception Was Handled. Database Filename: {DatabaseFilename}",
                        databaseFilename);
                }

                // Not found.
                return null;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex: ex, 
                    "FindParentCustomerAsync Failed. Exception Was NOT Handled. Database Filename: {DatabaseFilename}",
                    databaseFilename);

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }

        /// <summary>
        /// Find the data and build a customer model like the one
        /// passed which can be used to determine if data has changed.
        /// </summary>
        /// <param name="id">The id of the customer being processed.</param>
        /// <returns>A customer model</returns>
        public async Task<Customer> FindCustomerAsync(int id)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(FindCustomerAsync));

            try
            {
                if (!IsDataStoreAvailable) return null;

                // Ids of zero or less are rejected with a warning and null is returned. Null is
                // also returned when the id is not found.
                if (id > 0)
                {   
                    // Find the customer we have in the database right now
                    // which we are first going to add and then it's child
                    // elements as it is linked with foreign keys.
                    return await Current.FindWithChildrenAsync<Customer>(id, recursive: true);
                }

                // No customer just customerId was passed.
                App.AppLogger.LogWarning<CustomerData>("The CustomerId parameter is 0 or less. This method should be called with an id greater than zero.");

                await Task.CompletedTask;
                    
                // Not found.
                return null;
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        "FindCustomerAsync [{Id}] Failed. Exception Was NOT Handled. Database Filename: {DatabaseFilename}",
                        id, databaseFilename);

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        "FindCustomerAsync [{Id}] Failed. Exception Was Handled. Database Filename: {DatabaseFilename}",
                        id, databaseFilename);
                }

                // Not found.
                return null;
            }
            catch (Exception ex)
            {
                // Unlike the other lookups in this class, every exception here is logged as a
                // warning and turned into null. No exception is rethrown.
                App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        "FindCustomerAsync [{Id}] Failed. Exception Was Handled. Database Filename: {DatabaseFilename}",
                        id, databaseFilename);

                // Not found.
                return null;
            }
            finally
            {
                mc.End("Complete");
            }
        }


        /// <summary>
        /// Insert's a customer based in customer model
        /// </summary>
        /// <param name="customer">The customer model.</param>
        /// <returns>It saves the customer data for the user.</returns>
        public async Task<int> InsertCustomerAndDependentsAsync(Customer customer)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(InsertCustomerAndDependentsAsync));

            try
            {
                if (!IsDataStoreAvailable) return 0;

                // The Customer table is created when it is missing, so an insert can run against a
                // database that was never initialized.
                if (!await TableExistsAsync(Current, nameof(Customer)))
                {
                    LogTableAction(nameof(Customer), $"Create {nameof(Customer)} Tables");
                    CreateCustomerTables();
                    LogTableAction(nameof(Customer), $"Created {nameof(Customer)} Tables");
                }

                LogTableAction(nameof(Customer), $"Find {nameof(Customer)}");

                // Find the customer we have in the database right now
                // which we are first going to add and then it's child
                // elements as it is linked with foreign keys.
                await FindCustomerAsync(customer == null ? 0 : customer.Id);

                var firstCustomer = customer;
                // Merging only happens when the customer passes Customer.IsValid. Invalid
                // addresses are removed before the customer is looked up.
                if (Customer.IsValid(firstCustomer))
                {
                    // Clean any addresses which are not correctly formatted i.e. missing street1, city or state
                    CleanAddresses(firstCustomer);

                    var existingDbCustomer = await Current.FindWithChildrenAsync<Customer>(firstCustomer.Id);
                    if (existingDbCustomer == null)
                    {
                        // Set the CreatedOn Property for the New Customer Model and the New Addresses that are coming in
                        // to the current time.
                        LogTableAction(nameof(Customer), $"Load New {nameof(Customer)}: {firstCustomer.Id}");
                        // A customer that is new to the database is stamped with the current time.
                        // Only addresses that have no CreatedOn value, or one equal to
                        // DateTime.MinValue, are stamped.
                        firstCustomer.CreatedOn = App.CurrentDateTime;
                        InitilizeCreatedOn(firstCustomer.Addresses);

                        LogTableAction(nameof(Customer), $"InsertOrReplaceWithChildrenAsync {nameof(Customer)}: {firstCustomer.Id}");
                        await Current.InsertOrReplaceWithChildrenAsync(firstCustomer, recursive: true);
                    }
                    else
                    {
                        // Update the Tag DB Statuses with the NEW Customer Information:
                        // 1) Tags that are missing in the new customer information - mark as deleted
                        // 2) Tags that are coming back in the new customer information - restore tags
                        var tagsWereChanged = new List<bool>();
                        // Tags are hidden first and restored second, and both steps compare
                        // against the same existingDbCustomer snapshot. A tag can only be in one
                        // of the two sets, because one step needs it missing from the incoming
                        // data and the other needs it present. Each change that is made adds a
                        // true to tagsWereChanged. The list is only checked for any true value, so
                        // NewDataInDatabase is sent at most once, however many tags changed.
                        await HandleTagsMissingInAPIForAll(tagsWereChanged, firstCustomer, existingDbCustomer);
                        await HandleTagsDeletedNowInAPIForAll(tagsWereChanged, firstCustomer, existingDbCustomer);
                        if (tagsWereChanged.Any(x => x == true)) MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "NewDataInDatabase");

                        // Now update the DB with the new Customer information
                        // Set the CreatedOn Property for Updating the Existing Customer Model and the Existing Addresses of the
                        // Database of the current customer.
                        LogTableAction(nameof(Customer), $"Update Existing {nameof(Customer)}: {existingDbCustomer.Id}");
                        UpdateCreatedOn(existingDbCustomer.Addresses, firstCustomer.Addresses);

                        LogTableAction(nameof(Customer), $"Merge {nameof(Customer)} with Database");
                        // Please note that we will NOT remove any tags in the database that have tag coords and are not in the incoming tags
                        await UpdateCustomer(firstCustomer);

                        LogTableAction(nameof(Customer), $"Existing Customer: {existingDbCustomer.Id} Updated");
                    }
                }

                LogTableAction(nameof(Customer), $"Updating {nameof(Customer)}: {firstCustomer?.Id}");
                // This runs on every path, including when the customer failed IsValid.
                await Current.UpdateAsync(firstCustomer);
                LogTableAction(nameof(Customer), $"Updated {nameof(Customer)}: {firstCustomer?.Id}");

                return 0;
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<Tag>(ex: ex, 
                        $"Exception In {nameof(UpdateCustomerAsync)}. Exception Was NOT Handled.");

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<Tag>(ex: ex, 
                        $"Exception In {nameof(UpdateCustomerAsync)}. Exception Was Handled.");
                }

                return 0;
            }
            catch (Exception ex)
            {
                // Both branches rethrow the exception. A message of "not an error" only skips the
                // error log entry.
                if (!ex.Message.ToLowerInvariant().Equals("not an error")) {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        "Exception Processing Customer Data.");
                    
                    // Raise the exception.
                    throw;
                }
                else
                {   
                    // Raise the exception.
                    throw;
                }
            }
            finally
            {
                mc.End("Complete");
            }
        }

        public async Task<int> UpdateCustomerAsync(Customer customer)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(UpdateCustomerAsync));

            try
            {
                if (!IsDataStoreAvailable) return 0;

                // Now update the DB with the new Customer information.
                return await Current.UpdateAsync(customer);
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<Tag>(ex: ex, 
                        $"Exception In {nameof(UpdateCustomerAsync)}. Exception Was NOT Handled.");

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<Tag>(ex: ex, 
                        $"Exception In {nameof(UpdateCustomerAsync)}. Exception Was Handled.");
                }

                return 0;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<Tag>(ex: ex, 
                    $"Exception In {nameof(UpdateCustomerAsync)}. Exception Was NOT Handled.");

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion Customer Database Manipulation

        // ************************** //
        // OTCArcheryWeaponCode Items //
        // ************************** //
        #region OTCArcheryWeaponCode Items
        public async Task<List<OTCArcheryWeaponCode>> FindOTCArcheryWeaponCodes()
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(FindOTCArcheryWeaponCodes));

            try
            {
                if (!IsDataStoreAvailable) return new List<OTCArcheryWeaponCode>();

                return await Current.QueryAsync<OTCArcheryWeaponCode>("select * from OTCArcheryWeaponCode");
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<CustomerData>(ex: ex, 
                        $"Exception in {nameof(FindOTCArcheryWeaponCodes)}. Exception Was NOT Handled.");
                    
                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerData>(ex: ex, 
                        $"Exception in {nameof(FindOTCArcheryWeaponCodes)}. Exception Was Handled.");
                }

                return new List<OTCArcheryWeaponCode>();
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<CustomerData>(ex: ex, 
                    $"Exception in {nameof(FindOTCArcheryWeaponCodes)}. Exception Was NOT Handled.");

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion OTCArcheryWeaponCode Items

        // ************************* //
        // License Database Handling //
        // ************************* //
        #region License Database Handling
        public async Task DeleteLicensesAsync()
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(DeleteLicensesAsync));

            try
            {
                if (!IsDataStoreAvailable) return;
            
                // Drop the licenses and recreate the table. This process occurs during
                // login and we want to make sure we load fresh data every time.
                await Current.DropTableAsync<License>().ContinueWith(t => {
                      App.AppLogger.LogDebug<ICustomerData>("License Table Dropped");
                }).ContinueWith(async t => {
                    await Current.CreateTableAsync<License>()
                        .ContinueWith(task => {
                              App.AppLogger.LogDebug<ICustomerData>("License Table Created");
                        });
                }).Unwrap();
            }
            catch (SQLiteException ex)
            {
                if (ExceptionNotHandled(ex))
                {
                    App.AppLogger.LogError<Tag>(ex: ex, 
                        $"Exception In {nameof(DeleteLicensesAsync)}. Exception Was NOT Handled.");

                    // Raise the exception.
                    throw;
                }
                else
                {
                    App.AppLogger.LogWarning<Tag>(ex: ex, 
                        $"Exception In {nameof(DeleteLicensesAsync)}. Exception Was Handled.");
                }

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<Tag>(ex: ex, 
                    $"Exception In {nameof(DeleteLicensesAsync)}. Exception Was NOT Handled.");

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }
        #endregion License Database Handling

        #region Utility Logic For CustomerData
        /// <summary>
        /// The return value is the reverse of what MatchSqliteErrors gives: true means the caller
        /// must log an error and rethrow, and false means the caller should log a warning and carry
        /// on. When the error is recognised, the connection pool is reset first, so the next call
        /// through Current gets a new connection. Every SQLiteException catch block in this class
        /// relies on this contract.
        /// </summary>
        private bool ExceptionNotHandled(SQLiteException ex) {
            var handled = MatchSqliteErrors(ex);

            // Destroy pool so the next caller who comes along will build a new 
            // sqlite connection for them to establish. Then they will call this
            // method to try the processing and if the method still fails then
            // the error is printed and raised which will crash us more elegantly.
            if (handled) {
              SQLiteAsyncConnection.ResetPool();
              App.AppLogger.LogWarning<CustomerData>("The Sqlite Connect Pool was reset using SQLiteAsyncConnection.ResetPool()");
            }

            // If we handled the exception 
            // return true="handled" or false="NOT handled", raise an exception
            return ! handled;
        }
    
        /// <summary>
        /// The check looks up sqlite_master by exact table name, so the name must match the table's
        /// name exactly.
        /// </summary>
        private static async Task<bool> TableExistsAsync(SQLiteAsyncConnection database, string name)
        {
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods, nameof(TableExistsAsync));

            try
            {
                string query = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = ?";

                var tables = await database.QueryAsync<TableName>(query, name).ConfigureAwait(false);

                return tables.Count > 0;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<Tag>(ex: ex, 
                    $"Exception In {nameof(TableExistsAsync)}.");

                // Always throw for general exceptions.
                throw;
            }
            finally
            {
                mc.End("Complete");
            }
        }

        private static bool MatchSqliteErrors(SQLiteException ex) {
            // A SQLite error counts as handled when its result is Busy, NoMem, LockErr, Misuse or
            // CannotOpen, or when its message contains either of the two texts below. These are
            // treated as trouble with the connection rather than with the data. The message match
            // is done in lower case, so a change in the casing of the library's message does not
            // affect it.
            return (ex is SQLiteException sqlEx && sqlEx.Result == SQLite3.Result.Busy) ||
                (ex is SQLiteException sqlException && sqlException.Result == SQLite3.Result.NoMem) ||
                (ex is SQLiteException sqliteException && sqliteException.Result == SQLite3.Result.LockErr) ||
                (ex is SQLiteException sQLite3Exception && sQLite3Exception.Result == SQLite3.Result.Misuse) ||
                (ex is SQLiteException sqlite3Exception && sqlite3Exception.Result == SQLite3.Result.CannotOpen) ||
                (ex.Message.ToLowerInvariant().Contains("cannot create commands from unopened database"))
                || (ex.Message.ToLowerInvariant().Contains("bad parameter or other api misuse"));
        }
        
        private async Task HandleTagsMissingInAPIForAll(List<bool> tagsWereChanged, Customer customer, Customer existingCustomer)
        {
            // Handle entity level
            await HideTagsNowMissingFromAPI(tagsWereChanged, customer, existingCustomer);

            // Handle dependent level if dependents
            foreach (var customerBase in customer.Dependents ?? Enumerable.Empty<Customer>())
            {
                var existingCustomerDependent = await FindCustomerAsync(customerBase.Id);

                // Only process dependent if not null
                if (existingCustomerDependent != null)
                    await HideTagsNowMissingFromAPI(tagsWereChanged, customerBase, existingCustomerDependent);
            }
        }

        private async Task HandleTagsDeletedNowInAPIForAll(List<bool> tagsWereChanged, Customer customer, Customer existingCustomer)
        {
            // Handle entity level
            await RestoreTagsDeletedNowInAPI(tagsWereChanged, customer, existingCustomer);

            // Handle dependent level if dependents
            foreach (var customerBase in customer.Dependents ?? Enumerable.Empty<Customer>())
            {
                var existingCustomerDependent = await FindCustomerAsync(customerBase.Id);

                // Only process dependent if not null
                if (existingCustomerDependent != null)
                    await RestoreTagsDeletedNowInAPI(tagsWereChanged, customerBase, existingCustomerDependent);
            }
        }

        /// <summary>
        /// Tags that are saved locally but missing from the incoming customer are never removed
        /// here. They are only flagged with IsDeleted and written through UpdateTag. A tag that is
        /// already flagged is left alone, so running this twice adds nothing to tagsWereChanged.
        /// </summary>
        private async Task HideTagsNowMissingFromAPI(List <bool> tagsWereChanged, Customer customer, Customer existingCustomer)
        {
            foreach (var tag in existingCustomer.Tags)
            {
                if (customer.Tags.Exists(t => t.Id == tag.Id)) continue;

                // If the tag no longer exists in the API update it to deleted, here we have a subset of the tag (t)
                if (tag.IsDeleted == false)
                {
                    tag.IsDeleted = true;
                    await UpdateTag(tag);
                    tagsWereChanged.Add(true);
                    LogTableAction(nameof(Customer), $"Tag was set to deleted as it's missing in tags from server {nameof(Customer)}: {existingCustomer.Id}");
                }
            }
        }

        /// <summary>
        /// This is the reverse of HideTagsNowMissingFromAPI. A saved tag that is flagged as deleted
        /// and appears again in the incoming data has its flag cleared. Tags that were never
        /// flagged are not written.
        /// </summary>
        private async Task RestoreTagsDeletedNowInAPI(List <bool> tagsWereChanged, Customer customer, Customer existingCustomer)
        {
            foreach (var tag in existingCustomer.Tags)
            {
                if (!customer.Tags.Exists(t => t.Id == tag.Id)) continue;

                // If the tag no returns in the API update it, here we have a subset of the tag (t)
                if (tag.IsDeleted == true)
                {
                    // Restore the tag
                    tag.IsDeleted = false;
                    await UpdateTag(tag);
                    tagsWereChanged.Add(true);
                    LogTableAction(nameof(Customer), $"Tag was restored as now the tag is coming from the API. {nameof(Customer)}: {existingCustomer.Id}");
                }
            }
        }

        /// <summary>
        /// An address is dropped when its CustomerId is zero or less, or when Street1, City,
        /// StateName or StateCode is null. Empty strings are still accepted. A null or empty list
        /// is left unchanged.
        /// </summary>
        private void CleanAddresses(Customer customer)
        {
            if (customer.Addresses == null) return;
            if (customer.Addresses.Count == 0) return;

            var addresses = new List<Address>();
            foreach (var address in customer.Addresses)
            {
                if ((address.CustomerId <= 0) ||
                    (address.Street1 == null) ||
                    (address.City == null) ||
                    (address.StateName == null) ||
                    (address.StateCode == null))
                {
                    App.AppLogger.LogWarning<CustomerData>("The Customer Address is bad, it is being removed from the list of customer addresses. " +
                        "Address: " + GeneralHelper.NewtonsoftJsonStringify(address));
                }
                else
                {
                    addresses.Add(address);
                }
            }

            customer.Addresses = addresses;
        }

        private void Initialize()
        {
            LoggingHelper.ConsoleWriteLine($"CustomerData Initialize: " +
                $"Background Thread: {!MainThread.IsMainThread}, " +
                $"{System.Threading.Thread.CurrentThread.ManagedThreadId}, " +
                $"CustomerId: {App.DatabaseCustomerId}");

            // Get absolute path to database file.
            databaseFilename = StorageHelper.GetLocalDatabaseFilename(App.DatabaseCustomerId);

            LoggingHelper.ConsoleWriteLine("Database Filename: " + databaseFilename);

            // The following result in a SQLiteConnection which creates a database connection to
            // to the database over a SQLiteCommand.
            //      When true, all queries will be faster because they will not need
            //      to perform a file-system type check or a mutex lock or unlock (or both).
            database = new SQLiteAsyncConnection(databaseFilename, storeDateTimeAsTicks: true);

            var customerTableName = nameof(Customer);
            // A database file that has no Customer table is treated as new. In that case all
            // secure settings are removed, so that no settings stored for an earlier database are
            // carried over to it.
            if (!TableExistsAsync(Current, customerTableName).Result)
            {
                SecureSettings.RemoveAllSettings();
            }
    
            DropCustomerTables(false);
            CreateCustomerTables();
            HandleDatabaseUpgrades();

            // Server requests are allowed only after the tables exist and every upgrade step has
            // run. Anything that waits on this flag will therefore see the complete schema.
            App.ProcessServerRequests = true;
        }
        
        /// <summary>
        /// The upgrade steps run one after another, and each one blocks until it finishes.
        /// </summary>
        private void HandleDatabaseUpgrades()
        {
            LoggingHelper.AddStopwatch("STARTUP_DATABASE_UPGRADE");
            var upgradeManager = new UpgradeManager(Current);
            upgradeManager.Add_TransportationInfo_IsTransport().Wait();
            upgradeManager.Add_Tag_AskDidTurkeyHaveBeard().Wait();
            upgradeManager.Add_TagResponse_IsTagResponseReadyToUpload().Wait();
            upgradeManager.Add_TagResponse_AskDidTurkeyHaveBeard().Wait();
            upgradeManager.Add_TagResponse_TurkeyDidHaveBeard().Wait();
            upgradeManager.Add_TagResponse_TurkeyBeardLengthInches().Wait();
            upgradeManager.Add_Tag_IsTagVoided().Wait();
            upgradeManager.Add_Tag_IsTagUsed().Wait();
            upgradeManager.Add_License_IsLicenseVoided().Wait();
            upgradeManager.Add_Tag_IsDeleted().Wait();
            LoggingHelper.Stop("STARTUP_DATABASE_UPGRADE", "Method - HandleDatabaseUpgrades");
        }

        private void ListTableColumns(string tableName)
        {
            var mapping = Current.GetMappingAsync(typeof(TagResponse)).Result;

            LoggingHelper.ConsoleWriteLine("***** START OF [" + tableName.ToUpper() + "] *****");

            foreach (var column in mapping.Columns)
            {
                LoggingHelper.ConsoleWriteLine("[" + tableName + " - " + column.Name + "]");
            }

            LoggingHelper.ConsoleWriteLine("***** END OF [" + tableName.ToUpper() + "] *****");
        }

        private async Task RemoveSecureSettings() {
            SecureSettings.RemoveCustomerId();
            await SecureSettings.RemoveAPIJWT();
            SecureSettings.RemoveTokenSource();
        }
        
        private async Task CreateTable()
        {
            // Create a table for the GMUS Hunteds.
            if (!await TableExistsAsync(Current, nameof(GMUHunted)))
            {
                await Task.Run(async () =>
                {
                    await Current.CreateTableAsync<GMUHunted>()
                        .ContinueWith(t => LogTableCreated(nameof(GMUHunted)));
                });
            }

            await Task.CompletedTask;
        }
   
        /// <summary>
        /// All of these indexes are non-unique.
        /// </summary>
        private async Task CreateIndexes() {
            await Current.CreateIndexAsync<TransportationInfo>(l => l.Id, false);
            await Current.CreateIndexAsync<TagResponse>(l => l.Id, false);
            await Current.CreateIndexAsync<Tag>(l => l.Id, false);
            await Current.CreateIndexAsync<SubSpecies>(l => l.Id, false);
            await Current.CreateIndexAsync<SpeciesClass>(l => l.Id, false);
            await Current.CreateIndexAsync<OTCArcheryWeaponCode>(l => l.Id, false);
            await Current.CreateIndexAsync<License>(l => l.Id, false);
            await Current.CreateIndexAsync<License>(l => l.EffectiveToDate, false);
            await Current.CreateIndexAsync<GMUHunted>(l => l.Id, false);
            await Current.CreateIndexAsync<GMUHunted>(l => l.DaysHunted, false);
            await Current.CreateIndexAsync<GMU>(l => l.Id, false);
            await Current.CreateIndexAsync<GMU>(l => l.UnitVariantCode, false);
            await Current.CreateIndexAsync<Address>(l => l.Id, false);
            await Current.CreateIndexAsync<Customer>(l => l.Id, false);
        }

        /// <summary>
        /// A tag is included when its response, found by the tag's id, passes CanBeUploaded. The
        /// dependents are added to the same list by the caller.
        /// </summary>
        private async Task GetUploadTagsFromCustomer(Customer customer, List<TagResponse> tagsToUpload)
        {
            // Add any tag responses that are tagged and ready to go.
            foreach (var t in customer.Tags)
            {
                var tagResponse = await FindTagResponseAsync(t.Id);

                if (CanBeUploaded(tagResponse))
                {
                    tagsToUpload.Add(tagResponse);
                }
            }
        }

        /// <summary>
        /// Any one of the four clauses below is enough for a response to qualify, and a null
        /// response never qualifies. The last clause needs only IsTagAppliedOrQuestionnaireAnswered
        /// and IsTagResponseReadyToUpload. It therefore covers every response that the second and
        /// third clauses accept. In practice a response qualifies when it is IsUploaded with
        /// transportation ready, or when it is applied or answered and also ready to upload. Keep
        /// this in mind before making any single clause stricter.
        /// </summary>
        private static bool CanBeUploaded(TagResponse tagResponse) => (

                // After Arrival
                // Validation PASSED
                // GARLEREX Issuable
                //     Can be Uploaded
                //     a. Tag Response IsUploaded
                //     AND Transportation Information is Ready to Upload
                (tagResponse != null) && (
                tagResponse.IsUploaded &&
                tagResponse.IsTransportationInformationReadyToUpload)
                
                ||
                
                // Before Arrival
                // Validation WARN
                // NOT GARLEREX Issuable
                // No Credentials
                // ATI AND FS qfs-focal block: Not Started or Completed.
                // Might be GARLEREX Issuable, We Will Not Be Validating Yet
                //     Can be Uploaded
                //     a. Tag Response IsTagResponseReadyToUpload AND
                //     b. GMU Selected
                //     c. Tagging Instructions Acknowledged
                //     d. Animal Registered
                //     e. Ready To Upload
                (tagResponse != null) && (
                (tagResponse.IsTagAppliedOrQuestionnaireAnswered &&
                tagResponse.IsTagResponseReadyToUpload &&
                tagResponse.KillUnitId > 0) &&
                (tagResponse.TaggingInstructionsConfirmedOn.HasValue))

                ||

                // After Checkin
                // Validation WARN
                // e. No Credentials
                // Animal Checked In
                // Might be GARLEREX Issuable, We Will Not Be Validating Yet
                //     Can be Uploaded
                //     a. Tag Response IsTagResponseReadyToUpload AND
                //     b. GMU Selected
                //     c. Tagging Instructions Acknowledged
                //     d. Animal Registered
                //     e. Ready To Upload
                (tagResponse != null) && (
                (tagResponse.IsTagAppliedOrQuestionnaireAnswered &&
                tagResponse.IsTagResponseReadyToUpload &&
                tagResponse.KillUnitId > 0))

                ||
                
                // After Checkin
                // Validation PASSED
                // GARLEREX Issuable
                // Transported
                //     Can be Uploaded
                //     a. Tag Response IsTagResponseReadyToUpload AND
                //     b. Animal Is Checked In And Validation Has Passed
                //     c. OK as Transportation Blocks Have Already Been Completed
                (tagResponse != null) && (
                tagResponse.IsTagAppliedOrQuestionnaireAnswered &&
                tagResponse.IsTagResponseReadyToUpload)
            );
  
        private void LogTableCreated(string tableName) {
            LogTableAction(tableName, "Created");
        }

        private void LogTableDropped(string tableName) {
            LogTableAction(tableName, "Dropped");
        }

        private void LogTableAction(string tableName, string action) {
            LoggingHelper.ConsoleWriteLine(tableName +" Table " + action);
        }

        [Obsolete("Not used at the moment, keep just in case, remove at some point.", true)]
        private async Task ImportCustomer(Customer customer)
        {
            LoggingHelper.ConsoleWriteLine("Database Filename: " + databaseFilename);

            if (!IsDataStoreAvailable) return;

            // Always insert, we dropped the database and recreated it with Initialize
            await Current.InsertAsync(customer);

            // Customer Child Data Handling
            // Process the Addresses
            var address = customer.Addresses.FirstOrDefault();
            if (address != null)
            {
                address.CustomerId = customer.Id;
                address.Customer = customer;
                await Current.InsertAsync(address);
            }

            // Process the Licenses
            foreach (var license in customer.Licenses)
            {
                license.Customer = customer;
                license.CustomerId = customer.Id;
                await Current.InsertAsync(license);
            }

            // Process the Tags
            foreach (var tag in customer.Tags)
            {
                tag.Customer = customer;
                tag.CustomerId = customer.Id;
                await Current.InsertAsync(tag);

                // Tag Child Data Handling
                // Process the GMUS
                foreach (var gmu in tag.GMUS)
                {
                    // Foreign Key
                    gmu.Tag = tag;
                    gmu.TagId = tag.Id;
                }
            }
        }

        /// <summary>
        /// The parent customer is processed before its dependents. ParentId is set on every
        /// dependent before any of them is saved, so each dependent is written with its link to the
        /// parent.
        /// </summary>
        private async Task UpdateCustomer(Customer customer)
        {
            LoggingHelper.ConsoleWriteLine("Database Filename: " + databaseFilename);

            // First customer in the list is the head of the data structure, it has the cookie and all
            // the ids are populated. It takes precedence when saving data structures.
            var customers = new List<Customer>() { customer };
            if (customer.Dependents != null && customer.Dependents.Count > 0)
                customers.AddRange(customer.Dependents);

            AddParentToDependent(customer);

            foreach (var customerToProcess in customers)
            {
                // For each customer, the customer row and its addresses are written first, then
                // the licenses, then the tags. Each of these steps sets the owner id before the
                // row is saved.
                await InsertOrReplaceCustomers(customerToProcess);
                await InsertOrReplaceLicenses(customerToProcess);
                await InsertOrReplaceTag(customerToProcess);
            }
        }

        private async Task InsertOrReplaceCustomers(Customer customerToProcess)
        {
            if (!IsDataStoreAvailable) return;

            // Customer
            await Current.InsertOrReplaceAsync(customerToProcess);

            // Customer Child Data Handling
            // Process the Addresses
            if (customerToProcess.Addresses != null)
            {
                foreach (var address in customerToProcess.Addresses)
                {
                    // We are modifying the existing customer if not null
                    address.Customer = customerToProcess;
                    address.CustomerId = customerToProcess.Id;

                    await Current.InsertOrReplaceAsync(address);
                }
            }
        }
        
        private async Task InsertOrReplaceTag(Customer customerToProcess)
        {
            if (!IsDataStoreAvailable) return;

            // Tag Processing
            if (customerToProcess.Tags != null)
            {
                foreach (var tag in customerToProcess.Tags)
                {
                    // We are modifying the existing customer if not null
                    tag.Customer = customerToProcess;
                    // Tags are only ever inserted or replaced here and are never removed. Deletion
                    // is shown only through the IsDeleted flag.
                    tag.CustomerId = customerToProcess.Id;
                    
                    // NOTE: Soft Deletes Down the Jordan River. Flag They Changed but NEVER Remove!

                    // Tag Child Data Handling
                    // Process the GMUS
                    if (tag.GMUS != null)
                    {
                        foreach (var gmu in tag.GMUS)
                        {
                            // Foreign Key
                            gmu.Tag = tag;
                            gmu.TagId = tag.Id;
                        }
                    }

                    // Tag Child Data Handling
                    // Process the SubSpecies
                    if (tag.SubSpecies != null)
                    {
                        foreach (var subSpecies in tag.SubSpecies)
                        {
                            // Foreign Key
                            subSpecies.Tag = tag;
                            subSpecies.TagId = tag.Id;
                        }
                    }

                    // Tag Child Data Handling
                    // Process the SpeciesClass
                    if (tag.SpeciesClass != null)
                    {
                        foreach (var speciesClass in tag.SpeciesClass)
                        {
                            // Foreign Key
                            speciesClass.Tag = tag;
                            speciesClass.TagId = tag.Id;
                        }
                    }

                    // Tag Child Data Handling
                    // Process the OTCArcheryWeaponCodes
                    if (tag.OTCArcheryWeaponCodes != null)
                    {
                        foreach (var otcArcheryWeaponCode in tag.OTCArcheryWeaponCodes)
                        {
                            // Foreign Key
                            otcArcheryWeaponCode.Tag = tag;
                            otcArcheryWeaponCode.TagId = tag.Id;
                        }
                    }

                    // Save the tag with the child elements. Sqlite.Net.Extensions takes care
                    // of the updates, no need to save each child object manually.
                    await Current.InsertOrReplaceWithChildrenAsync(tag, recursive: true);
                }
            }
        }

        private async Task InsertOrReplaceLicenses(Customer customerToProcess)
        {
            if (!IsDataStoreAvailable) return;

            if (customerToProcess != null)
            {
                // License
                if (customerToProcess.Licenses != null)
                {
                    foreach (var license in customerToProcess.Licenses)
                    {
                        // We are modifying the existing customer if not null
                        license.Customer = customerToProcess;
                        license.CustomerId = customerToProcess.Id;

                        await Current.InsertOrReplaceAsync(license);
                    }
                }
            }
        }

        /// <summary>
        /// Every dependent's ParentId is set to the id of the customer passed in; a null list has none.
        /// </summary>
        private static void AddParentToDependent(Customer customer)
        {
            foreach (var item in customer.Dependents ?? Enumerable.Empty<Customer>())
            {
                item.ParentId = customer.Id;
            }
        }

        [Obsolete("Not used as it's unreliable.")]
        private async Task HandleCustomerDataChanged(Customer customer, Customer customerBefore) {
            var customerAfter = await FindCustomerAsync(
                customer == null ? 0 : customer.Id);
            
            customer.HasChanged = DoJsonCheckSumsMatch(customerBefore, customerAfter);

            if (customer.HasChanged) {
                Vibration.Vibrate();
            }
        }

        /// <summary>
        /// Only entities whose CreatedOn is null or equal to DateTime.MinValue receive the current
        /// time. Any existing stamp is kept as it is.
        /// </summary>
        private void UpdateCreatedOn<T>(List<T> entities, List<T> newEntities) where T : DataModelBase
        {
            foreach (var entity in newEntities)
            {
                if (entity.CreatedOn.HasValue && entity.CreatedOn.Value.CompareTo(DateTime.MinValue) != 0)
                    continue;

                entity.CreatedOn = App.CurrentDateTime;
            }
        }

        private void InitilizeCreatedOn<T>(List<T> entities) where T : DataModelBase
        {
            foreach (var entity in entities)
            {
                if (entity.CreatedOn.HasValue && entity.CreatedOn.Value.CompareTo(DateTime.MinValue) != 0) 
                    continue;

                entity.CreatedOn = App.CurrentDateTime;
            }
        }
    
        /// <summary>
        /// Preserve writes $id and $ref markers. Because of this, the back references between
        /// customers and their child items serialize instead of failing as a cycle.
        /// </summary>
        private string JsonStringify(object o) {
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                ReferenceHandler = ReferenceHandler.Preserve
            };

            return JsonSerializer.Serialize(o, options);
        }

        private bool DoJsonCheckSumsMatch(Customer customerBefore, Customer customerAfter) {
            var jsonBefore = JsonStringify(customerBefore);
            var jsonAfter = JsonStringify(customerAfter);

            var beforeCustomerCheckSumBase64 = GenerateCheckSumFromJson(jsonBefore);
            var afterCustomerCheckSumBase64 = GenerateCheckSumFromJson(jsonAfter);
            
            App.AppLogger.LogDebug<CustomerData>("The customer checksum before data retrieval is {CustomerBeforeCheckSumBase64}"
                ,beforeCustomerCheckSumBase64);
            App.AppLogger.LogDebug<CustomerData>("The customer checksum after data retrieval is {CustomerBeforeCheckSumBase64}"
                ,afterCustomerCheckSumBase64);

            // This returns true when the two checksums differ.
            return beforeCustomerCheckSumBase64.CompareTo(afterCustomerCheckSumBase64) != 0;
        }

        /// <summary>
        /// MD5 is used here only to detect changes between two serializations of a customer, not
        /// for any security purpose.
        /// </summary>
        private static string GenerateCheckSumFromJson(string json) {

            var md5 = MD5.Create();
            byte[] dataBytesInput = ArrayHelper.ObjectToByteArray(json);

            return Convert.ToBase64String(md5.ComputeHash(dataBytesInput));
        }
        #endregion Utility Logic For CustomerData

        /// <summary>
        /// The Customer and Tag maps copy an object of the same type but leave out CreatedOn and
        /// UpdatedOn. Copying over an existing object therefore keeps its timestamps.
        /// </summary>
        private class MapperProfile : Profile
        {
            public MapperProfile()
            {
                CreateMap<Customer, Customer>()
                    .ForMember(dest => dest.CreatedOn, opt => opt.Ignore())
                    .ForMember(dest => dest.UpdatedOn, opt => opt.Ignore());
                CreateMap<Tag, Tag>()
                    .ForMember(dest => dest.CreatedOn, opt => opt.Ignore())
                    .ForMember(dest => dest.UpdatedOn, opt => opt.Ignore());
            }
        }
    }
}
