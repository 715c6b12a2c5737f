/*
 * Serves as the shared base for the app's view models: it implements INotifyPropertyChanged
 * through SetProperty, mirrors app-wide state kept on App (current date, fake-date flag, account
 * connection, current customer) and loads the signed-in customer and dependents into a list of
 * identification view models. Several properties read App in their getters while their setters
 * only store a private field and raise a notification, so bindings see a new value only when App
 * was changed first, as UpdateFakeDate expects. AuthenticationResponseViewModel is a separate
 * result holder with a static error counter.
 */
using GARLEREX.HuntTag.Controls;
using GARLEREX.HuntTag.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static GARLEREX.HuntTag.Resources.AppResources;

namespace GARLEREX.HuntTag.ViewModels
{
    /// <summary>
    /// Carries the outcome of one sign-in attempt, including whether to prompt for an MFACode
    /// before continuing the session.
    /// </summary>
    public class AuthenticationResponseViewModel
    {
        /// <summary>
        /// Static, so one count is shared by every instance for the life of the process; nothing in
        /// this class resets it.
        /// </summary>
        public static int ContinuousErrorCount { get; set; }
        public bool IsAuthenticated { get; set; }
        public string Session { get; set; }
        public string MFACode { get; set; }
        public bool PromptForMFACode { get; set; }
        public string AccessToken { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Returns a new instance with every string empty rather than null and both flags false, so
        /// readers need no null checks; the static counter is left untouched.
        /// </summary>
        public static AuthenticationResponseViewModel GetDefault() =>
            new AuthenticationResponseViewModel()
            {
                Session = string.Empty,
                AccessToken = string.Empty,
                IsAuthenticated = false,
                PromptForMFACode = false,
                MFACode = string.Empty,
                Message = string.Empty,
            };
    }

    public class CustomerBaseViewModel : INotifyPropertyChanged
    {
        bool _connectedToCustomerAccount;
        bool _networkAvailable;
        DateTime _currentDate;
        string _currentDateString;
        bool _isFakeDate;
        bool _showFakeDateInformation;
        Customer _customerData;
        Address _addressData;

        bool isBusy;
        string title = string.Empty;

        bool _hasDependents;
        CustomerIdentificationViewModel _tagCustomerIdentification;
        TagDetailsViewModel _currentTagDetails;
        TagResponse _currentTagResponse;
        List<GMUHunted> _currentGMUSHunted;

        string _huntSeason;
        string _abbreviatedHuntSeason;

        public CustomerBaseViewModel()
        {
            CurrentDate = App.CurrentDate;
            IsFakeDate = App.IsFakeCurrentDate;
            ConnectedToCustomerAccount = App.ConnectedToCustomerAccount;
        }

        /// <summary>
        /// Call after App.CurrentDate or App.IsFakeCurrentDate has changed: each assignment raises
        /// PropertyChanged when it differs from the last stored value, bindings then re-read
        /// getters that read App, and the fake-date details are hidden again.
        /// </summary>
        public void UpdateFakeDate()
        {
            CurrentDate = App.CurrentDate;
            CurrentDateString = UpdateCurrentDate();
            IsFakeDate = App.IsFakeCurrentDate;
            ShowFakeDateInformation = false;
        }

        /// <summary>
        /// The getter reads App while the setter updates both App and the field; the field only
        /// decides whether a change notification fires.
        /// </summary>
        public bool ConnectedToCustomerAccount { get => App.ConnectedToCustomerAccount; set { App.ConnectedToCustomerAccount = value; SetProperty(ref _connectedToCustomerAccount, value); } }
        public bool NetworkAvailable { get => _networkAvailable; set => SetProperty(ref _networkAvailable, value); }
        /// <summary>
        /// The getter ignores _currentDate, so setting a date that differs from App.CurrentDate
        /// notifies listeners, who still read App's value.
        /// </summary>
        public DateTime CurrentDate { get => App.CurrentDate; set => SetProperty(ref _currentDate, value); }
        /// <summary>
        /// Each read recomputes the text from App.CurrentDate; in this custom format the slashes
        /// become the current culture's date separator.
        /// </summary>
        public string CurrentDateString { get => UpdateCurrentDate(); set => SetProperty(ref _currentDateString, value); }
        private static string UpdateCurrentDate() => App.CurrentDate.Date.ToString("MM/dd/yyyy");
        public bool IsFakeDate { get => App.IsFakeCurrentDate; set => SetProperty(ref _isFakeDate, value); }
        public bool ShowFakeDateInformation { get => _showFakeDateInformation; set => SetProperty(ref _showFakeDateInformation, value); }
        /// <summary>
        /// App.CurrentCustomer is overwritten on every assignment, even when the value equals the
        /// stored one and no notification fires.
        /// </summary>
        public Customer CustomerData { get => _customerData; set { App.CurrentCustomer = value; SetProperty(ref _customerData, value); } }
        public Address AddressData { get => _addressData; set => SetProperty(ref _addressData, value); }

        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }
        public string Title { get => title; set => SetProperty(ref title, value); }

        /// <summary>
        /// When language is changed, this must be called to refresh the page titles and abbreviated names.
        /// Because this is a shared object, updating the App.CurrentCustomer.Title or App.CurrentCustomer.Name
        /// properties still require a call to RefreshTitle(App.CurrentCustomer.Title) to update the page title.
        /// </summary>
        /// <param name="title"></param>
        public void RefreshTitle(string title) => Title = title;

        public bool HasDependents { get => _hasDependents; set => SetProperty(ref _hasDependents, value); }

        public CustomerIdentificationViewModel TagCustomerIdentification { get => _tagCustomerIdentification; set => SetProperty(ref _tagCustomerIdentification, value); }
        /// <summary>
        /// Picks the parent or dependent template by IsParent, so an invalid customer gets the
        /// dependent template; the cast requires the resource under that key to be a
        /// ControlTemplate.
        /// </summary>
        public void SetCustomerIdentificationTemplate(CustomerIdentificationView customerIdentificationView, CustomerIdentificationViewModel customerIdentification)
        {
            string templateKeyName = null;
            if(customerIdentification.IsParent)
            {
                templateKeyName = "CustomerIdentificationParentTemplate";
            }
            else
            {
                templateKeyName = "CustomerIdentificationDependentTemplate";
            }

            var template = (ControlTemplate)Application.Current.Resources[templateKeyName];
            customerIdentificationView.ControlTemplate = template;
        }

        /// <summary>
        /// Takes the list of customers registered, the current CustomerData from either the app or from the API,
        /// Identifies and populates the AddressData (which is perpetually shared between all Customer'ss),
        /// Finds if HasDependents, and toggles that value, and takes either the current customer (even if invalid)
        /// or chooses the first one.
        /// </summary>
        /// <param name="Customers">List of current customer identifications (your own and all dependents).</param>
        /// <param name="currentCustomer">Can be null or invalid.</param>
        /// <returns>A minimally valid currentCustomer (could still be invalid).</returns>
        protected async Task<CustomerIdentificationViewModel> PopulateCustomerAddressAndIdentification(ObservableCollection<CustomerIdentificationViewModel> Customers, CustomerIdentificationViewModel currentCustomer)
        {
            // On the UI thread the API call is moved to a thread-pool thread with Task.Run, so any
            // synchronous work inside it does not block the UI; elsewhere it is awaited directly.
            if (MainThread.IsMainThread)
            {
                CustomerData = await Task.Run(async () =>
                   {
                       return await App.CustomerApi.GetCustomerAsync();
                   });
            }
            else
            {
                CustomerData = await App.CustomerApi.GetCustomerAsync();
            }

            // An invalid customer returns the first existing entry, or null when the list is
            // empty, and leaves AddressData, HasDependents and the list unchanged.
            if(!Customer.IsValid(CustomerData))
            {
                return Customers.FirstOrDefault();
            }

            // One address, the customer's first, is given to every identification view model added
            // below.
            AddressData = PopulateAddress(CustomerData);
            List<Customer> customersWithDependants = PopulateCustomers(CustomerData);

            // Adds only ids not already listed, so repeated calls do not duplicate entries and
            // existing entries keep their old data: with Customers holding id 5 and the API
            // returning 5 and 7, only 7 is added.
            foreach (var customerWithDependentsFromDatabase in customersWithDependants)
            {
                var customerExists = Customers.FirstOrDefault(c => c.CustomerId == customerWithDependentsFromDatabase.Id) is not null;
                if (!customerExists)
                {
                    Customers.Add(new CustomerIdentificationViewModel(customerWithDependentsFromDatabase, AddressData));
                }
            }
            // The list holds the customer plus dependents, so a count above one means at least one
            // dependent.
            HasDependents = (customersWithDependants.Count > 1);

            // A passed currentCustomer is returned as given even if it is not in Customers; only
            // null falls back to the first entry.
            return currentCustomer == null ? Customers.FirstOrDefault() : currentCustomer;
        }

        public TagDetailsViewModel CurrentTagDetails { get => _currentTagDetails; set => SetProperty(ref _currentTagDetails, value); }
        public TagResponse CurrentTagResponse { get => _currentTagResponse; set => SetProperty(ref _currentTagResponse, value); }
        public List<GMUHunted> CurrentGMUSHunted { get => _currentGMUSHunted; set => SetProperty(ref _currentGMUSHunted, value); }

        public string FormatHuntSeason()
        {
            // CurrentTagDetails itself must be set; only its Tag is checked for null.
            if (CurrentTagDetails.Tag == null) return string.Empty;
            // Fills the IHuntedLabel format with the lowercased species, the year and the species
            // as stored.
            return string.Format(IHuntedLabel, CurrentTagDetails.Tag.Species.ToLower(), CurrentTagDetails.Tag.Year, CurrentTagDetails.Tag.Species);
        }

        public string FormatAbbreviatedHuntSeason()
        {
            if (CurrentTagDetails.Tag == null) return string.Empty;
            return string.Format(QuestionnaireDidObserverTurkey, CurrentTagDetails.Tag.Year.ToString(), CurrentTagDetails.Tag.Species);
        }

        public string HuntSeason { get => _huntSeason; set => SetProperty(ref _huntSeason, value); }
        public string AbbreviatedHuntSeason { get => _abbreviatedHuntSeason; set => SetProperty(ref _abbreviatedHuntSeason, value); }

        /// <summary>
        /// Addresses are always shared among Customers.
        /// </summary>
        /// <param name="customer">Customer can be dependent or not.</param>
        /// <returns>The customer's first address, or null when there is none.</returns>
        public Address PopulateAddress(Customer customer)
        {
            if (customer == null) return null;
            if (customer.Addresses == null) return null;
            if (!(customer.Addresses.Count > 0)) return null;
            return customer.Addresses.FirstOrDefault();
        }

        /// <summary>
        /// This returns the customer followed by the customer's dependents.
        /// </summary>
        /// <param name="customer">Customer can be dependent or not.</param>
        /// <returns>Customer with a list of customer's dependents and current one also.</returns>
        public List<Customer> PopulateCustomers(Customer customer)
        {
            // A null customer yields an empty list; otherwise the customer comes first, then its
            // dependents in their stored order, and Dependents must not be null because
            // List.AddRange throws on null.
            var customers = new List<Customer>();
            if (customer != null)
            {
                customers.Add(customer);
                customers.AddRange(customer.Dependents);
            }
            return customers;
        }

        #region Required to implement INotifyPropertyChanged
        /// <summary>
        /// Returns false without notifying when the default equality comparer finds the values
        /// equal; otherwise stores the value, runs onChanged and then raises PropertyChanged with
        /// the caller's property name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the event to a local keeps a handler removed on another thread between the
            // null check and the call from causing a NullReferenceException.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
