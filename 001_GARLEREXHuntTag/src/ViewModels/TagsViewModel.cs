/*
 * Builds and maintains the list of tag cards for the current customer on the tags page. The
 * constructor loads customers and tags once through AsyncHelpers.RunSync. It also subscribes to
 * the "LoadDataFromDatabase" message, which reapplies language strings and reloads on the main
 * thread. A full reload goes through PopulateCustomersAndTagsAsync, which picks the current
 * customer identification and then rebuilds TagDetailsList in PopulateTags, guarded by
 * IsUpdatingTags. ProcessTagChanges patches the existing list instead. Each card gets localized
 * labels from UpdateTagLabels, and each card command records an analytics event before navigating
 * to a route carrying the tag id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Controls;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Timer = System.Timers.Timer;
using System.Timers;
using GARLEREX.Library.Helpers;
using Microsoft.AppCenter.Analytics;

namespace GARLEREX.HuntTag.ViewModels
{
    public class TagsViewModel : CustomerBaseViewModel
    {
        private TagDetailsListViewModel _selectedTagDetails;
        private CustomerIdentificationViewModel _currentCustomerIdentification;
        private bool _isUpdatingTags;
        private double _versionUpdateHeight;
        private bool _showVersionUpdate;

        /// <summary>
        /// Filled by the base class's PopulateCustomerAddressAndIdentification during a full reload
        /// and emptied by ResetCustomer.
        /// </summary>
        public ObservableCollection<CustomerIdentificationViewModel> Customers { get; private set; }

        /// <summary>
        /// Bound list of tag cards: PopulateTags rebuilds it from scratch, while ProcessTagChanges
        /// only appends and removes cards.
        /// </summary>
        public ObservableCollection<TagDetailsListViewModel> TagDetailsList { get; private set; }

        /// <summary>
        /// The customer whose tags are listed; while it is null, neither the full reload nor
        /// ProcessTagChanges changes TagDetailsList.
        /// </summary>
        public CustomerIdentificationViewModel CurrentCustomerIdentification
        {
            get => _currentCustomerIdentification;
            set => SetProperty(ref _currentCustomerIdentification, value);
        }

        private bool IsUpdatingTags
        {
            get => _isUpdatingTags;
            set => SetProperty(ref _isUpdatingTags, value);
        }

        public double VersionUpdateHeight
        {
            get => _versionUpdateHeight;
            set => SetProperty(ref _versionUpdateHeight, value);
        }

        public bool ShowVersionUpdate
        {
            get => _showVersionUpdate;
            set => SetProperty(ref _showVersionUpdate, value);
        }

        public TagsViewModel()
        {
            RefreshTitle(AppResources.MyTagsLabel);

            Customers = new ObservableCollection<CustomerIdentificationViewModel>();
            TagDetailsList = new ObservableCollection<TagDetailsListViewModel>();

            NewDataArrived = false;
            // Picks the onboarding text before the first load, from whether the app holds a valid
            // customer id.
            UpdateConnectedToCustomerAccount(App.IsValidCustomerId);
            // The constructor cannot await, so the initial load of customers and tags is handed to
            // AsyncHelpers.RunSync.
            AsyncHelpers.RunSync(async () =>
            {
                await PopulateCustomersAndTagsAsync();
            });
            // Lets another component force a reload. The handler moves to the main thread because
            // it updates bound properties and TagDetailsList. It refreshes the title and strings
            // before rebuilding, so the new cards get their labels in the current language through
            // UpdateTagLabels.
            MessagingCenter.Subscribe<ICustomerApi>(this, "LoadDataFromDatabase", (app) => {

                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
               
                    UpdateLanguageContent();
                    await PopulateCustomersAndTagsAsync();

                }); 
            });
            TagDetailsList.CollectionChanged += (sender, args) =>
            {
            };
        }

        public string SelectedTagId { get; set; }

        /// <summary>
        /// Marks the page busy and clears any selected card each time the page appears;
        /// OnDisappearing only clears the busy flag.
        /// </summary>
        public void OnAppearing()
        {
            IsBusy = true;
            SelectedItem=null;
        }

        public void OnDisappearing()
        {
            IsBusy = false;
        }

        /// <summary>
        /// Each card command reads the tag from the card passed as the command parameter, so the
        /// parameter must be a non-null card. TaggingMode=true here, while
        /// AnswerQuestionnaireCommand opens the same questionnaire route with TaggingMode=false.
        /// </summary>
        public ICommand TagMyAnimalCommand =>
            new Command<TagDetailsListViewModel>(async (tagDetailsList) =>
            {
                AppCenterService.Current.TagMyAnimalClicked(tagDetailsList.Tag.CustomerId, tagDetailsList.Tag.Id);
                await App.GoToAsync($"HunterTaggingQuestionnaire?SelectedTagId={tagDetailsList.Tag.Id}&TaggingMode=true");
            });

        public ICommand TaggingInstructionsHelpCommand =>
            new Command<TagDetailsListViewModel>(async (tagDetailsList) =>
            {
                AppCenterService.Current.TaggingInstructionsHelpClicked(tagDetailsList.Tag.CustomerId,
                    tagDetailsList.Tag.Id);
                await App.GoToAsync($"TaggingInstructionsPage?TaggingInstructionsPage&SelectedTagId={tagDetailsList.Tag.Id}");
            });

        public ICommand TransportationInstructionsHelpCommand =>
            new Command<TagDetailsListViewModel>(async (tagDetailsList) =>
            {
                AppCenterService.Current.TransportationInstructionsHelpClicked(tagDetailsList.Tag.CustomerId,
                    tagDetailsList.Tag.Id);
                await App.GoToAsync($"TransportationInstructionsPage?TransportationInstructionsPage&SelectedTagId={tagDetailsList.Tag.Id}");
            });

        public ICommand AnswerQuestionnaireCommand =>
            new Command<TagDetailsListViewModel>(async (TagDetailsListViewModel tagDetails) =>
            {
                AppCenterService.Current.QuestionnaireClicked(tagDetails.Tag.CustomerId, tagDetails.Tag.Id);
                await App.GoToAsync(
                    $"HunterTaggingQuestionnaire?SelectedTagId={tagDetails.Tag.Id}&TaggingMode=false");
            });

        /// <summary>
        /// Opens the transportation form for the card's tag, with tagging mode off.
        /// </summary>
        public ICommand TransportationFormCommand => new Command<TagDetailsListViewModel>(async (tagDetails) =>
        {
            AppCenterService.Current.TransportationClicked(tagDetails.Tag.CustomerId, tagDetails.Tag.Id);
            await App.GoToAsync($"TransportationForm?SelectedTagId={tagDetails.Tag.Id}&TaggingMode=false");
        });


        #region All data related logic

        /// <summary>
        /// A tag counts only when its GMUS collection has at least one entry. A null customer
        /// yields null rather than an empty sequence, so callers check the customer first.
        /// </summary>
        private IEnumerable<Tag> GetValidTags(Customer customer) => customer?.Tags.Where(t => t.GMUS.Count > 0);

        /// <summary>
        /// Applies changes without rebuilding the list: tags neither voided nor deleted that are not
        /// yet listed are appended, and listed tags that are now voided or deleted are removed.
        /// Appended tags are not sorted by SortOrder.
        /// </summary>
        internal async Task ProcessTagChanges()
        {
            // Example: the list shows tags A and B, and the fetched customer has A voided, B
            // unchanged and a new tag C. A is removed, B keeps its card as it was, and C is
            // appended at the end with its response and labels. A listed tag that no longer comes
            // back among the customer's valid tags is left in place.
            if (CurrentCustomerIdentification is not null)
            {
                // Fetches the customer by id rather than reusing
                // CurrentCustomerIdentification.Customer; a null result leaves the list untouched.
                var customer = await App.CustomerApi.GetCustomerAsync(CurrentCustomerIdentification.CustomerId);

                if (customer is null)
                {
                    return;
                }

                foreach (var tag in GetValidTags(customer))
                {
                    // Cards are matched to tags by Id only, so other changes to a listed tag that
                    // is still valid are not copied onto its card.
                    var matchingTagDetails = TagDetailsList.Where(t => t.Tag.Id == tag.Id).FirstOrDefault();

                    if (matchingTagDetails == null) // Add it
                    {
                        // A new tag that is voided or deleted is skipped, as in PopulateTags.
                        if (tag.IsTagVoided == false && tag.IsDeleted == false) // for now only tags that are not voided or deleted are added
                        {
                            var tagDetails = new TagDetailsListViewModel(
                                tag,
                                await App.CustomerApi.FindTagResponseAsync(tag.Id));
                            UpdateTagLabels(tagDetails);
                            TagDetailsList.Add(tagDetails);
                        }
                        else
                        {
                            App.AppLogger.LogWarning<TagsViewModel>(
                                $"The Tag with TagId: {tag.Id} is Voided and will be prevented from showing in the list of tags.");
                        }
                    }
                    else if (tag.IsTagVoided || tag.IsDeleted) // Remove it.
                    {
                        var tagToRemove = TagDetailsList.Where(t => t.Tag.Id == tag.Id).FirstOrDefault();
                        if (tagToRemove != null)
                        {
                            TagDetailsList.Remove(tagToRemove);
                        }
                    }

                }
            }
        }

        public async Task PopulateCustomersAndTagsAsync()
        {
            try
            {
                // The base-class helper fills Customers and returns the identification to show,
                // given the current one; that result replaces CurrentCustomerIdentification.
                CurrentCustomerIdentification =
                    await PopulateCustomerAddressAndIdentification(Customers, CurrentCustomerIdentification);

                if (CurrentCustomerIdentification is not null)
                {
                    // Rebuilds the cards, then calls HandleTagsNoDataNavigation with false and the
                    // no-data route. When no identification comes back, neither step runs and the
                    // list keeps its previous cards.
                    await PopulateTags(CurrentCustomerIdentification.Customer);
                    App.HandleTagsNoDataNavigation(
                        false, 
                        "///TagsPage/TagsNoDataPage", 
                        nameof(PopulateCustomersAndTagsAsync));
                }
            }
            catch (Exception ex)
            {
                // Any failure during the load is logged and swallowed, so callers such as the
                // constructor and DeleteTags carry on with whatever state was reached.
                App.AppLogger.LogError<TagsPage>(ex, $"Exception in {nameof(TagsPage)} constructor.");
            }
        }

        /// <summary>
        /// Precondition: CurrentCustomerIdentification is set; otherwise reading its Customer
        /// throws a NullReferenceException.
        /// </summary>
        public async Task PopulateTags()
        {
            await PopulateTags(CurrentCustomerIdentification.Customer);
        }

        /// <summary>
        /// Switches the listed customer to the given identification and rebuilds its cards. Only
        /// after that does it apply the identification template to the view.
        /// </summary>
        public async Task PopulateTags(
            CustomerIdentificationView customerIdentificationView,
            CustomerIdentificationViewModel customerIdentificationViewModel)
        {
            CurrentCustomerIdentification = customerIdentificationViewModel;
            await PopulateTags(CurrentCustomerIdentification.Customer);
            SetCustomerIdentificationTemplate(customerIdentificationView,CurrentCustomerIdentification);
        }

        /// <summary>
        /// Rebuilds TagDetailsList from scratch. If a rebuild is already running, the call does
        /// nothing rather than waiting. The call that set the flag resets it in finally, so a failed
        /// load does not block later loads.
        /// </summary>
        private async Task PopulateTags(Customer customer)
        {
            bool updating = false;

            try
            {
               
                if (!IsUpdatingTags)
                {
                    IsUpdatingTags = true;
                    updating = true;
                    // TagDetailsList is emptied before any response is fetched. The new cards are
                    // gathered in a local list and added to the bound list only after sorting.
                    TagDetailsList.Clear();
                    var tagDetailsList = new List<TagDetailsListViewModel>();

                    // With a null customer or null Tags, the list stays empty after the clear.
                    if (customer != null && customer.Tags != null)
                    {
                        foreach (var tag in GetValidTags(customer))
                        {
                            if (tag.IsTagVoided == false && tag.IsDeleted == false)
                            {
                                // Responses are fetched one tag at a time, in sequence. Each card
                                // is built with whatever FindTagResponseAsync returns for its tag.
                                var tagResponse = await App.CustomerApi.FindTagResponseAsync(tag.Id);
                                tagDetailsList.Add(new TagDetailsListViewModel(tag, tagResponse));
                            }
                            else
                            {
                                App.AppLogger.LogWarning<TagsViewModel>(
                                    $"The Tag with TagId: {tag.Id} is Voided or Deleted and will be prevented from showing in the list of tags.");
                            }
                        }

                        // Sorting happens on the gathered cards: SortOrder values 3, 1, 2 are
                        // added as 1, 2, 3. OrderBy is stable, so cards with equal values keep
                        // their fetch order.
                        foreach (var tag in tagDetailsList.OrderBy(o => o.SortOrder))

                        {
                            UpdateTagLabels(tag);
                            TagDetailsList.Add(tag);
                        }
                    }
                }
            }
            finally
            {
                if (updating)
                {
                    IsUpdatingTags = false;
                }
            }
        }

        /// <summary>
        /// Copies the current localized strings onto a card; draw-hunt tags get the combined
        /// hunt-and-permit number label and others the plain permit label. Labels are set only when
        /// a card is built, so a language change reaches existing cards through a reload.
        /// </summary>
        private static void UpdateTagLabels(TagDetailsListViewModel tagDetail)
        {
            tagDetail.LegalHuntStartDateLabel = AppResources.LegalHuntStartDateLabel;
            tagDetail.PurchaseDateLabel = AppResources.PurchaseDateLabel;

            if (tagDetail.Tag.IsDrawHunt)
            {
                tagDetail.PermitNumberLabel = AppResources.HuntNumberPermitNumberLabel;
            }
            else
            {
                tagDetail.PermitNumberLabel = AppResources.PermitNumberLabel;
            }

            tagDetail.LegalSpeciesLabel = AppResources.LegalSpeciesLabel;
            tagDetail.ValidationNumberLabel = AppResources.ValidationNumberLabel;
            tagDetail.TransportationNumberPrimaryPermitLabel = AppResources.TransportationNumberPrimaryPermitLabel;
            tagDetail.TransportationNumberSecondaryPermitLabel = AppResources.TransportationNumberSecondaryPermitLabel;
            tagDetail.TagMyAnimalButton = AppResources.TagMyAnimalButton;
            tagDetail.QuestionnaireButton = AppResources.QuestionnaireButton;
            tagDetail.ExpiredTagLabel = AppResources.ExpiredTagLabel;
            tagDetail.TransportationButtonText = AppResources.TransportationTitle;
        }

        #endregion

        #region Properties related to the view

        public TagDetailsListViewModel SelectedItem
        {
            get => _selectedTagDetails;
            set => SetProperty(ref _selectedTagDetails, value);
        }

        /// <summary>
        /// Stores the connection state and chooses the logged-in or not-logged-in onboarding text
        /// from it.
        /// </summary>
        public void UpdateConnectedToCustomerAccount(bool connected)
        {
            ConnectedToCustomerAccount = connected;
            
            OnboardingTextSection1 = ConnectedToCustomerAccount
                ? AppResources.OnboardingTagsSection1LoggedInText
                : AppResources.OnboardingTagsSection1NotLoggedInText;
        }

        private string _onboardingTextSection1;

        public string OnboardingTextSection1
        {
            get => _onboardingTextSection1;
            set => SetProperty(ref _onboardingTextSection1, value);
        }

        private string _toolbarHelp;

        public string ToolbarHelp
        {
            get => _toolbarHelp;
            set => SetProperty(ref _toolbarHelp, value);
        }

        private string _dependentsSwipeLabel;

        public string DependentsSwipeLabel
        {
            get => _dependentsSwipeLabel;
            set => SetProperty(ref _dependentsSwipeLabel, value);
        }

        private bool _newDataArrived;

        public bool NewDataArrived
        {
            get => _newDataArrived;
            set => SetProperty(ref _newDataArrived, value);
        }

        /// <summary>
        /// Refreshes the title and toolbar strings only; card labels change when the list is
        /// rebuilt.
        /// </summary>
        public void UpdateLanguageContent()
        {
            RefreshTitle(AppResources.MyTagsLabel);
            ToolbarHelp = AppResources.Help;
            DependentsSwipeLabel = AppResources.DependentsSwipeLabel;
        }

        private static void LogTagDetailsListChanged(NotifyCollectionChangedEventArgs args)
        {
            App.AppLogger.LogDebug($"{GeneralHelper.FormatWithNewLineTabs(1)}Previous {nameof(TagDetailsList)} Count - {args.OldItems?.Count ?? 0}, " +
                                   $"Currrent {nameof(TagDetailsList)} Count - {args.NewItems?.Count ?? 0}");

            if (args.OldItems != null)
            {
                foreach (var item in args.OldItems)
                {
                    LogTagDetailsListItemChanged($"{nameof(TagDetailsList)} Previous", item);
                }
            }

            if (args.NewItems != null)
            {
                foreach (var item in args.NewItems)
                {
                    LogTagDetailsListItemChanged($"{nameof(TagDetailsList)} Data Changed", item);
                }
            }
        }

        private static void LogTagDetailsListItemChanged(string message, object item)
        {
            if (item is not null)
            {
                var t = (TagDetailsListViewModel) item;
                App.AppLogger.LogDebug($"{message} - " +
                                       $"{GeneralHelper.FormatWithNewLineTabs(1)}CustomerId: {t.Tag.CustomerId}, " +
                                       $"{GeneralHelper.FormatWithNewLineTabs()}FullName: {t.Tag.Customer.FullName()} " +
                                       $"{GeneralHelper.FormatWithNewLineTabs()}TagId: {t.Tag.Id} " +
                                       $"{GeneralHelper.FormatWithNewLineTabs()}Hunt# - Permit#: {t.Tag.GetPermitHuntNumber()}");
            }
        }

        /// <summary>
        /// Drops the held customer data and empties Customers; a failure is logged rather than
        /// thrown. TagDetailsList and CurrentCustomerIdentification are not changed here.
        /// </summary>
        public void ResetCustomer()
        {
            try
            {
                CustomerData = null;
                Customers.ClearFix();
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError<TagsPage>(ex, $"Exception in TagsPage resetting customer.");
            }
        }

        /// <summary>
        /// Deletes the stored tags through the API, then runs the full reload so the list reflects
        /// the deletion.
        /// </summary>
        public async Task DeleteTags()
        {
            await App.CustomerApi.DeleteTagsAsync();
            await PopulateCustomersAndTagsAsync();
        }
        #endregion
    }
}
