/*
 * Sits between the app and two collaborators: a customer service, which authenticates, fetches the
 * customer and accepts tag uploads, and a customer data layer, which holds tags, tag responses,
 * GMU records and lookup codes. Reads from the data layer are moved off the main thread with
 * Task.Run when called from it. The instance flag isApiCurrentlySynching, together with
 * App.IsAPISyncingLocked and App.ConnectedToCustomerAccount, gates both uploading and customer
 * retrieval. Creating or recreating the data store switches App.DatabaseCustomerId first, then
 * runs LoadCustomerIfExists, which calls RetrieveCustomerAsync and then broadcasts
 * "LoadDataFromDatabase". Nearly every method reports failures through App.HandleException and
 * returns null, an empty list or nothing, instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AutoMapper;

using Xamarin.Essentials;
using Xamarin.Forms;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;

using Serilog;
using Serilog.Context;

using GARLEREX.Shared.HuntTagApp.RequestResponse;
using GARLEREX.Library.Helpers;
using GARLEREX.Library.Diagnostics;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Helpers;
using Microsoft.AppCenter.Crashes;
using GARLEREX.HuntTag.Services;
using GARLEREX.HuntTag.Data;
using GARLEREX.Shared.HuntTagApp.CloudWatch;
using GARLEREX.HuntTag.Exceptions;

namespace GARLEREX.HuntTag.Apis
{
    /// <summary>
    /// Each public method builds a MethodContext at entry and ends it in finally, so the timing or
    /// log scope is closed on every return and exception path.
    /// </summary>
    public class CustomerApi : ICustomerApi
    {
        /// <summary>
        /// Remote side: used for Cognito authentication, fetching a customer by id and uploading a
        /// single tag response.
        /// </summary>
        private readonly ICustomerService<Customer> _customerService;

        /// <summary>
        /// Storage side: every read, save, delete and store creation in this class goes through it.
        /// </summary>
        private readonly ICustomerData _customerData;

        /// <summary>
        /// Plain instance flag, written only through SetIsApiCurrentlySynching. UploadTagResponses
        /// and RetrieveCustomerAsync refuse to start while it is true, and the parameterless
        /// GetCustomerAsync falls back to App.CurrentCustomer instead of querying.
        /// </summary>
        bool isApiCurrentlySynching = false;

        #region Construction

        /// <summary>
        /// Raised with true only by RetrieveCustomerAsync, after a valid customer fetched from the
        /// service has been written to the data layer.
        /// </summary>
        public event EventHandler<bool> CustomerChanged;

        public CustomerApi(ICustomerService<Customer> customerService, ICustomerData customerData)
        {
            _customerService = customerService;
            _customerData = customerData;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Not gated by the sync flag; returns the service response as is, or null when the service
        /// call or the JSON logging throws.
        /// </summary>
        public async Task<CustomerAuthenticationResponse> AuthenticateCustomer(CognitoAuthenticationRequest cognitoAuthenticationRequest)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);
            try
            {
                //Even though this is performed in the cusomter service, I thought it would be good to have a logging point here.
                var response = await _customerService.AuthenticateCognitoUser(cognitoAuthenticationRequest);
                // The response is serialised to JSON for the debug log, so the serialisation runs
                // on every call.
                mc.LogDebug<CustomerApi>("{AuthenticateCognitoUser} response: {CustomerAuthenticationResponse}", nameof(_customerService.AuthenticateCognitoUser), GeneralHelper.JsonStringify(response));
                return response;
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"{nameof(AuthenticateCustomer)} failed. Current CustomerId: {App.CurrentCustomerId}");

                return null;
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Uploads each pending tag response for the current customer and, for each one the service
        /// accepts, updates its upload and transportation fields locally. Nothing happens when
        /// another sync is running, syncing is locked, or no customer account is connected.
        /// </summary>
        public async Task UploadTagResponses()
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                // All three conditions must hold; if any fails the method does nothing and
                // uploadCount is never logged.
                if (!isApiCurrentlySynching && !App.IsAPISyncingLocked && App.ConnectedToCustomerAccount)
                {
                    int uploadCount = 0;

                    try
                    {
                        // Set before GetCustomerAsync is called below. That overload sees the flag
                        // already true, records that it did not set it, and so leaves it true for
                        // the rest of the upload.
                        SetIsApiCurrentlySynching(true);

                        App.AppLogger.LogDebug<App>("Fetching Tags to Upload");
                        Customer currentCustomer = await GetCustomerAsync(App.CurrentCustomerId);

                        // An invalid or missing current customer skips the whole upload and only
                        // logs at debug level.
                        if (Customer.IsValid(currentCustomer))
                        {
                            List<TagResponse> tagsToUpload = await _customerData.TagsToUpload(currentCustomer);
                            App.AppLogger.LogDebug<App>("There are {TagUploadCount} Responses to Upload.", tagsToUpload?.Count ?? 0);

                            foreach (TagResponse tagToUpload in tagsToUpload)
                            {
                                #region Try Catch Tagresponse Upload
                                // Each tag is uploaded in turn; a false result from the service is
                                // logged and the loop moves on, but an exception is rethrown
                                // below.
                                try
                                {
                                    App.AppLogger.LogDebug<App>("APP_TAG_UPLOAD_ATTEMPT: Uploading Tag: " + GeneralHelper.NewtonsoftJsonStringify(tagToUpload));
                                    
                                    AppCenterService.Current.AttemptingTagUpload(currentCustomer.Id, tagToUpload.Id, tagToUpload.DidTagAnimal, App.ConnectivityTest.IsConnected);

                                    // Only a true result from the service counts as a successful
                                    // upload and triggers the local updates below.
                                    if (await _customerService.UploadTagResponse(tagToUpload))
                                    {
                                        App.AppLogger.LogDebug<App>("{APP_TAG_UPLOADED_UPDATE}: Update Tag as Uploaded: {Tag}", "APP_TAG_UPLOADED_UPDATE", tagToUpload);

                                        #region Update the tag if it isn't uploaded
                                        // First upload of this response: clears the ready flag,
                                        // stamps both dates with App.CurrentDateTime, and nulls
                                        // the transportation timestamps. A response already marked
                                        // uploaded keeps its existing upload fields.
                                        if (!tagToUpload.IsUploaded)
                                        {
                                            tagToUpload.IsUploaded = true;
                                            tagToUpload.IsTagResponseReadyToUpload = false;
                                            tagToUpload.UploadedOn = App.CurrentDateTime;
                                            tagToUpload.UpdatedOn = App.CurrentDateTime;

                                            tagToUpload.TransportationInformationConfirmedOn = null;
                                            tagToUpload.TransportationInformationUploadedOn = null;
                                        }
                                        #endregion

                                        #region Update the TransportationInformation if it is uploaded
                                        // Runs after the block above, so a transportation upload
                                        // stamped here is not wiped by the nulling there. For a
                                        // new response with transportation ready, the result is
                                        // IsUploaded true, both ready flags false,
                                        // TransportationInformationUploadedOn set to now and
                                        // TransportationInformationConfirmedOn null.
                                        if (tagToUpload.IsTransportationInformationReadyToUpload)
                                        {
                                            tagToUpload.IsTransportationInformationReadyToUpload = false;
                                            tagToUpload.TransportationInformationUploadedOn = App.CurrentDateTime;
                                        }
                                        #endregion

                                        // The response is saved before the GMU records are read
                                        // back for the same tag id and written again with
                                        // SaveTagGMUSHuntag.
                                        await _customerData.SaveTagResponse(tagToUpload);
                                        List<GMUHunted> gmusHunted = await _customerData.FindGMUSHuntedAsync(tagToUpload.Id);
                                        await _customerData.SaveTagGMUSHuntag(tagToUpload.Id, gmusHunted);

                                        // Counts only successful uploads; the finally block logs
                                        // this count even when the loop stops early.
                                        uploadCount++;

                                        #region App Center Tracking
                                        // Tagged animals and questionnaire-only responses are
                                        // reported under separate AppCenter events, chosen by
                                        // DidTagAnimal.
                                        if (tagToUpload.DidTagAnimal)
                                        {
                                            AppCenterService.Current.TaggedAnimalUploaded(currentCustomer.Id, tagToUpload.Id);
                                        }
                                        else
                                        {
                                            AppCenterService.Current.QuestionnaireUploaded(currentCustomer.Id, tagToUpload.Id);
                                        }
                                        #endregion

                                        App.AppLogger.LogInformation<App>("{APP_TAG_UPLOAD_SUCCESS}: Successfully Uploaded {UploadedCount} of {TotalCount} Tags. Tag: {Tag}",
                                            CloudWatchTags.GetCloudWatchName("APP_TAG_UPLOAD_SUCCESS"), uploadCount, tagsToUpload.Count, tagToUpload);
                                    }
                                    else
                                    {
                                        // Failed uploads leave the local response unchanged.
                                        AppCenterService.Current.TagResponseUploadFailure(currentCustomer.Id, tagToUpload.Id, tagToUpload.DidTagAnimal, App.ConnectivityTest.IsConnected);

                                        App.AppLogger.LogWarning<App>("APP_TAG_UPLOAD_FAILURE: Failed Uploading Tag: " + GeneralHelper.NewtonsoftJsonStringify(tagToUpload));
                                    }
                                    
                                }
                                catch (Exception tagResponseUploadException)
                                {
                                    AppCenterService.Current.TagResponseUploadException(currentCustomer.Id, tagToUpload.Id, tagToUpload.DidTagAnimal);

                                    App.AppLogger.LogWarning<App>(tagResponseUploadException, "APP_TAG_UPLOAD_EXCEPTION: Failed Uploading Tag Due To An Exception: " + GeneralHelper.NewtonsoftJsonStringify(tagToUpload));

                                    // Rethrowing stops the loop, so the remaining tags are not
                                    // tried in this pass; the exception is reported by the catch
                                    // just below.
                                    throw;
                                }
                                #endregion
                            }
                        }
                        else
                        {
                            App.AppLogger.LogDebug<App>("No Customer has been loaded yet, therefore uploading isn't needed yet.");
                        }
                    }
                    catch (Exception ex)
                    {
                        App.HandleException(ex, $"{CloudWatchTags.GetCloudWatchException("APP_TAG_UPLOAD")} - There was a problem uploading tag responses via the API. " +
                            $"Current CustomerId: {App.CurrentCustomerId}. EXCEPTION: {GeneralHelper.NewtonsoftJsonStringify(ex)}");
                    }
                    finally
                    {
                        App.AppLogger.LogDebug<App>("Tag Responses Upload Complete. [{UploadCount}] Tag Responses were Uploaded.", uploadCount);
                        // Always cleared here, whether the loop finished, stopped early or never
                        // found a valid customer, so a later call can start again.
                        SetIsApiCurrentlySynching(false);
                    }
                }
            }
            catch (HuntTagUnauthorizedException authenticationUnauthorized)
            {
                // Unauthorized and too-many-requests failures are reported to AppCenter instead of
                // App.HandleException, and the method returns normally.
                AppCenterService.Current.AuthenticationUnauthorized(CloudWatchTags.GetCloudWatchException("APP_TAG_UPLOAD", nameof(HuntTagUnauthorizedException).ToUpperInvariant()), authenticationUnauthorized);
            }
            catch (HuntTagTooManyRequestsException tooManyEx)
            {
                AppCenterService.Current.TooManyAPIRequests(CloudWatchTags.GetCloudWatchException("APP_TAG_UPLOAD", nameof(HuntTagTooManyRequestsException).ToUpperInvariant()), tooManyEx);
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"The {nameof(UploadTagResponses)} failed. Current CustomerId: {App.CurrentCustomerId}");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Forwards a non-null response to the data layer for deletion of its transportation info;
        /// a null argument is only logged as a warning.
        /// </summary>
        public async Task ClearTransportationInfo(TagResponse tagResponse)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if(tagResponse != null)
                {
                    await _customerData.DeleteTransportationInfo(tagResponse);
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>("There is no TagResponse to save. This method shouldn't be called with a null value.");
                    await Task.CompletedTask;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, "Failed clearing the transportation info for TagResponseId: " + tagResponse.Id + ".");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Plain pass-through save with a null guard; errors are reported and not rethrown.
        /// </summary>
        public async Task SaveTagResponse(TagResponse tagResponse)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if(tagResponse != null)
                {
                    await _customerData.SaveTagResponse(tagResponse);
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>("There is no TagResponse to save. This method shouldn't be called with a null value.");
                    await Task.CompletedTask;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, "Failed saving the TagResponseId: " + tagResponse.Id + ".");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// A null list is logged and ignored; an empty list is passed through to the data layer
        /// unchanged.
        /// </summary>
        public async Task SaveTagGMUSHuntag(string tagId, List<GMUHunted> gmusHunted)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if(gmusHunted != null)
                {
                    await _customerData.SaveTagGMUSHuntag(tagId, gmusHunted);
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>("There are no GMUHunted records to save. This method shouldn't be called with a null value.");
                    await Task.CompletedTask;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, "Failed saving the TagId: " + tagId + " for the GMUHunted records.");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Marks the response as answered and ready to upload, which UploadTagResponses later
        /// clears once the service accepts it. Nothing is saved unless both arguments are non-null.
        /// </summary>
        public async Task TagIsAppliedOrQuestionnaireAnswered(TagResponse tagResponse, Tag tag)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if(tag != null && tagResponse != null)
                {
                    tagResponse.IsTagAppliedOrQuestionnaireAnswered = true;
                    // A positive KillUnitId means an animal was tagged. For example, KillUnitId 45
                    // gives DidTagAnimal true and TaggedOn set to now, while 0 or a negative value
                    // gives DidTagAnimal false and TaggedOn null.
                    tagResponse.DidTagAnimal = tagResponse.KillUnitId > 0;
                    tagResponse.TaggedOn = tagResponse.DidTagAnimal ? (DateTime?)App.CurrentDateTime : null;
                    tagResponse.IsTagResponseReadyToUpload = true;

                    // The tag is updated before the response is saved; if the tag update throws,
                    // the response is not saved.
                    await _customerData.UpdateTag(tag);
                    await _customerData.SaveTagResponse(tagResponse);
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>("There is no Tag or TagResponse. This method shouldn't be called with a null values.");
                    await Task.CompletedTask;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, "Failed saving the TagResponse.");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Only raises IsTransportationInformationReadyToUpload. The next successful upload in
        /// UploadTagResponses clears it and stamps TransportationInformationUploadedOn.
        /// </summary>
        public async Task TransportationInformationConfirmed(TagResponse tagResponse, Tag tag)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if (tag != null && tagResponse != null)
                {
                    tagResponse.IsTransportationInformationReadyToUpload = true;

                    await _customerData.UpdateTag(tag);
                    await _customerData.SaveTagResponse(tagResponse);
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>("There is no Tag or TagResponse. This method shouldn't be called with a null values.");
                    await Task.CompletedTask;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, "Failed saving confirmation of TransportationInfo.");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// App.DatabaseCustomerId is switched before the data layer rebuilds its store, and the
        /// customer is loaded only afterwards. Any failure in the three steps is reported as a
        /// customer-loading failure.
        /// </summary>
        public async Task RecreateDataStore(int databaseCustomerId)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                //Changing the Database Customer Id which we are pointing to for database.
                App.DatabaseCustomerId = databaseCustomerId;

                _customerData.RecreateDataStore(databaseCustomerId);

                await LoadCustomerIfExists();
            }
            catch (Exception ex)
            {
                App.HandleException(ex, "Failed Loading The Customer.");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Same sequence as RecreateDataStore, but calls CreateDataStore on the data layer.
        /// </summary>
        public async Task CreateDataStore(int dataStoreCustomerId)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                //Changing the Database Customer Id which we are pointing to for database.
                App.DatabaseCustomerId = dataStoreCustomerId;

                _customerData.CreateDataStore(dataStoreCustomerId);

                await LoadCustomerIfExists();
            }
            catch (Exception ex)
            {
                App.HandleException(ex, "Failed Loading The Customer.");
            }
            finally
            {
                mc.End();
            }
        }
        #endregion

        #region Private API Methods
        /// <summary>
        /// Single writer of the sync flag, so every change to it passes through here.
        /// </summary>
        private void SetIsApiCurrentlySynching(bool isSynching)
        {
            isApiCurrentlySynching = isSynching;
        }

        /// <summary>
        /// Retrieves the customer from the service and stores it together with its dependents in the local database.
        /// </summary>
        public async Task<Customer> RetrieveCustomerAsync(int id)
        {
            // setSynching records whether this call raised the flag, so the finally block clears
            // only a flag this call owns.
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);
            bool setSynching = false;

            try
            {
                // Ids of zero or less return null without touching the flag or the service.
                if (id > 0)
                {
                    if (!isApiCurrentlySynching && !App.IsAPISyncingLocked && App.ConnectedToCustomerAccount)
                    {
                        SetIsApiCurrentlySynching(true);
                        setSynching = true;

                        // Runs only after this call has taken the flag, so it is skipped whenever
                        // retrieval is blocked.
                        App.CurrentAppShell.HandleDiagnostics(nameof(RetrieveCustomerAsync));

                        //Lets load the parent customer if it exists.
                        Customer parentCustomer = await _customerData.FindParentCustomerAsync();

                        //Now Load the Database Customer Id
                        if (App.IsValidCustomerId)
                        {
                            // The customer is fetched from the remote service, not from the data
                            // layer.
                            AppCenterService.Current.RetrieveCustomer(id);

                            Customer customer = await _customerService.GetCustomerAsync(id);

                            // Checked again after the network call: if the app's customer id
                            // stopped being valid while the request ran, the fetched customer is
                            // dropped and null is returned, so nothing is stored.
                            if (App.IsValidCustomerId)
                            {
                                // A customer that fails Customer.IsValid is neither stored nor
                                // announced through CustomerChanged, but it is still returned to
                                // the caller below.
                                if (Customer.IsValid(customer))
                                {
                                    await _customerData.InsertCustomerAndDependentsAsync(customer);
                                    CustomerChanged?.Invoke(this, true);
                                }
                            }
                            else
                            {
                                customer = null;
                            }

                            return customer;
                        }

                        return null;
                    }
                    else
                    {
                        // The blocked path logs every gate value for diagnosis and returns null
                        // without changing the flag.
                        App.AppLogger.LogDebug<CustomerApi>($"Syncing to get customer data is blocked - " +
                            $"{nameof(isApiCurrentlySynching)}: {isApiCurrentlySynching}, " +
                            $"{nameof(App.IsAPISyncingLocked)}: {App.IsAPISyncingLocked}, " +
                            $"{nameof(App.IsValidCustomerId)}: {App.IsValidCustomerId}, " +
                            $"{nameof(App.ConnectedToCustomerAccount)}: {App.ConnectedToCustomerAccount}");

                        await Task.CompletedTask;
                        return null;
                    }
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>("The CustomerId parameter is 0 or less. This method should be called with an id greater than zero.");
                    await Task.CompletedTask;
                    return null;
                }
            }

            #region Specific Handling for Unauthorized and Too Many Requests
            catch (HuntTagUnauthorizedException authenticationUnauthorized)
            {
                AppCenterService.Current.AuthenticationUnauthorized(CloudWatchTags.GetCloudWatchException("APP_TAG_UPLOAD", nameof(HuntTagUnauthorizedException).ToUpperInvariant()), authenticationUnauthorized);

                // Awaiting Task.FromResult(null) just returns null; every failure path of this
                // method gives the caller null.
                return await Task.FromResult<Customer>(null);
            }
            catch (HuntTagTooManyRequestsException tooManyEx)
            {
                AppCenterService.Current.TooManyAPIRequests(CloudWatchTags.GetCloudWatchException("APP_TAG_UPLOAD", nameof(HuntTagTooManyRequestsException).ToUpperInvariant()), tooManyEx);

                return await Task.FromResult<Customer>(null);
            }
            #endregion

            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(RetrieveCustomerAsync)}. Id {id}.");
                return await Task.FromResult<Customer>(null);
            }
            finally
            {
                // Only a call that set the flag clears it; the blocked path leaves it to the other
                // operation.
                if (setSynching)
                {
                    SetIsApiCurrentlySynching(false);
                }
                mc.End();
            }
        }
        #endregion

        #region Database related Public API Methods
        /// <summary>
        /// Returns the stored tags, or an empty list rather than null when the lookup throws.
        /// </summary>
        public async Task<List<Tag>> GetTagsAsync()
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                // On the main thread, the data call is wrapped in Task.Run so any synchronous work
                // inside it runs on a pool thread instead of blocking the UI; off the main thread
                // it is awaited directly. The same pattern repeats in the lookups below.
                if (MainThread.IsMainThread)
                {
                    return await Task.Run(async () =>
                    {
                        return await _customerData.FindTagsAsync();
                    });
                }
                else
                {
                    return await _customerData.FindTagsAsync() ;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(GetTagsAsync)}");
                return await Task.FromResult<List<Tag>>(new List<Tag>());
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// A null or empty id is logged and returns null without querying.
        /// </summary>
        public async Task<TagResponse> FindTagResponseAsync(string id)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    if (MainThread.IsMainThread)
                    {
                        return await Task.Run(async () =>
                        {
                            return await _customerData.FindTagResponseAsync(id);
                        });
                    }
                    else
                    {
                        return await _customerData.FindTagResponseAsync(id);
                    }
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>($"The id parameter is null or empty. This method should be called with a valid TagResponse Id.");

                    return null;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(FindTagResponseAsync)}");
                return null;
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Returns the GMU records stored for a tag response id, or null for an empty id or a
        /// failed lookup.
        /// </summary>
        public async Task<List<GMUHunted>> FindGMUSHuntedAsync(string id)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    if (MainThread.IsMainThread)
                    {
                        return await Task.Run(async () =>
                        {
                            return await _customerData.FindGMUSHuntedAsync(id);
                        });
                    }
                    else
                    {
                        return await _customerData.FindGMUSHuntedAsync(id);
                    }
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>($"The id parameter is null or empty. This method should be called with a valid TagResponse Id.");

                    return null;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(FindTagResponseAsync)}");
                return null;
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Looks a tag up by id in the data layer; null covers an empty id, a failed lookup and
        /// whatever the data layer returns for an unknown id.
        /// </summary>
        public async Task<Tag> GetTagAsync(string id)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    if (MainThread.IsMainThread)
                    {
                        return await Task.Run(async () =>
                        {
                            return await _customerData.FindTagAsync(id);
                        });
                    }
                    else
                    {
                        return await _customerData.FindTagAsync(id);
                    }
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>($"The id parameter is null or empty. This method should be called with a valid Tag Id.");

                    return null;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(GetTagAsync)}");
                return null;
            }
            finally
            {
                mc.End();
            }
        }


        /// <summary>
        /// Reads a customer by id from the data layer, not the service. Unlike the parameterless
        /// overload, it does not check the sync flag before querying.
        /// </summary>
        public async Task<Customer> GetCustomerAsync(int id)
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);
            bool setSynching = false;

            try
            {
                if (id > 0)
                {
                    // When App.IsValidCustomerId is false, the in-memory App.CurrentCustomer is
                    // returned and the requested id is ignored.
                    if (App.IsValidCustomerId)
                    {
                        //This was made public so it needs it.
                        setSynching = !isApiCurrentlySynching;
                        // The flag is set even if it was already true; setSynching is captured
                        // first so that a caller such as UploadTagResponses, which already holds
                        // the flag, keeps it after this returns.
                        SetIsApiCurrentlySynching(true);

                        if (MainThread.IsMainThread)
                        {
                            return await Task.Run(async () =>
                            {
                                return await _customerData.FindCustomerAsync(id);
                            });
                        }
                        else
                        {
                            return await _customerData.FindCustomerAsync(id);
                        }
                    }
                    else
                    {
                        return App.CurrentCustomer;
                    }
                }
                else
                {
                    App.AppLogger.LogWarning<CustomerApi>($"The id parameter is 0 or less. This method should be called with a Customer Id greater than zero.");

                    return null;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(GetCustomerAsync)}(int id)");
                return null;
            }
            finally
            {
                // Clears the flag only when this call raised it; for example, a call made inside
                // an upload leaves the flag true for the upload to clear.
                if (setSynching)
                {
                    SetIsApiCurrentlySynching(false);
                }
                mc.End();
            }
        }

        /// <summary>
        /// Deletes every stored tag through the data layer; failures are reported, not thrown.
        /// </summary>
        public async Task DeleteTagsAsync()
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                await _customerData.DeleteTagsAsync();
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(DeleteTagsAsync)}");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Same as DeleteTagsAsync, but for licenses.
        /// </summary>
        public async Task DeleteLicensesAsync()
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                await _customerData.DeleteLicensesAsync();
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(DeleteLicensesAsync)}");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Returns the parent customer from the data layer. While another operation holds the sync
        /// flag, it returns App.CurrentCustomer instead of querying.
        /// </summary>
        public async Task<Customer> GetCustomerAsync()
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);
            bool setSynching = false;

            try
            {
                if (!isApiCurrentlySynching)
                {
                    if (App.IsValidCustomerId)
                    {
                        //This was made public so it needs it.
                        SetIsApiCurrentlySynching(true);
                        // Recorded so that only this call clears the flag in finally; the early
                        // returns through App.CurrentCustomer never set it.
                        setSynching = true;

                        if (MainThread.IsMainThread)
                        {
                            return await Task.Run(async () =>
                            {
                                return await _customerData.FindParentCustomerAsync();
                            });
                        }
                        else
                        {
                            return await _customerData.FindParentCustomerAsync();
                        }
                    }
                    else
                    {
                        //if the database customer id is 0 if means the database has no data in it; so no reason to
                        //take up CPU to query when there is nobody there to query.
                        return App.CurrentCustomer;
                    }
                }
                else
                {
                    return App.CurrentCustomer;
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(GetCustomerAsync)}");
                return null;
            }
            finally
            {
                if (setSynching)
                {
                    SetIsApiCurrentlySynching(false);
                }
                mc.End($"{nameof(GetCustomerAsync)} Complete");
            }
        }

        #endregion

        #region DATABASE LOOKUP DATA METHODS
        /// <summary>
        /// Lookup codes from the data layer; an exception yields an empty list rather than null.
        /// </summary>
        public async Task<List<OTCArcheryWeaponCode>> FindOTCArcheryWeaponCodes()
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                if (MainThread.IsMainThread)
                {
                    return await Task.Run(async () =>
                    {
                        return await _customerData.FindOTCArcheryWeaponCodes();
                    });
                }
                else
                {
                    return await _customerData.FindOTCArcheryWeaponCodes();
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(FindOTCArcheryWeaponCodes)}");
                return new List<OTCArcheryWeaponCode>();
            }
            finally
            {
                mc.End();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Uses App.CurrentCustomerId, which may differ from the id just given to the data store.
        /// Any non-zero id triggers retrieval; a negative id reaches RetrieveCustomerAsync, which
        /// logs a warning and returns null.
        /// </summary>
        private async Task LoadCustomerIfExists()
        {
            MethodContext mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);

            try
            {
                App.AppLogger.LogDebug<App>($"LoadCustomerIfExists - Loading Customer if it exists.");

                int customerId = App.CurrentCustomerId;

                if (customerId != 0)
                {
                    // RetrieveCustomerAsync handles its own errors and returns null when blocked,
                    // so the message below is sent even when no customer was retrieved or stored.
                    await RetrieveCustomerAsync(customerId);

                    // Sent with App.CustomerApi as the sender, so subscribers registered for
                    // ICustomerApi with this message name are notified after each retrieval
                    // attempt.
                    MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "LoadDataFromDatabase");
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Exception in {nameof(LoadCustomerIfExists)}");
            }
            finally
            {
                mc.End();
            }
        }

        /// <summary>
        /// Clears App's sync lock before loading, so only isApiCurrentlySynching and the account
        /// connection can still block retrieval. A running upload therefore still causes the
        /// retrieval to be skipped.
        /// </summary>
        public async Task ForceRetrievingCustomerAsync()
        {
            App.UnlockAPISyncing();

            // Without a connected customer account, the lock is still cleared but nothing is
            // loaded.
            if (App.ConnectedToCustomerAccount)
            {
                //Not sure why this was a problem, adding a saftey second check in case it was something to do with the 
                //alert controller should be part of the main thread.
                if (MainThread.IsMainThread)
                {
                    // LoadCustomerIfExists catches its own exceptions, so this method adds no try
                    // block of its own.
                    await Task.Run(async () =>
                    {
                        await LoadCustomerIfExists();
                    });
                }
                else
                {
                    await LoadCustomerIfExists();
                }
            }
        }
        #endregion
    }
}
