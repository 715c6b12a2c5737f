/*
 * Keeps a bindable list of customers and a list of licenses for the current customer, showing only
 * licenses that are not voided, with the latest effective-to date first. The constructor fills
 * both lists synchronously, then listens for two database messages from the customer API and
 * refreshes on the main thread. Picking another customer through ItemChangedCommand rebuilds the
 * license list from that customer's data. PopulateLicenses clears and rebuilds Licenses, while
 * ProcessLicenseChanges only removes entries that have since been voided.
 */
using GARLEREX.HuntTag.Models;
using GARLEREX.Library.Helpers;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using GARLEREX.HuntTag.Helpers;
using System.Linq;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.Apis;

namespace GARLEREX.HuntTag.ViewModels
{
    public class LicensesViewModel : CustomerBaseViewModel
    {
        private CustomerIdentificationViewModel _currentCustomerIdentification;

        public ObservableCollection<CustomerIdentificationViewModel> Customers { get; private set; }
        public ObservableCollection<License> Licenses { get; private set; }

        public CustomerIdentificationViewModel CurrentCustomerIdentification
        {
            get => _currentCustomerIdentification;
            set => SetProperty(ref _currentCustomerIdentification, value);
        }

        /// <summary>
        /// Re-entry guard for PopulateLicenses, so a rebuild that starts while another is running
        /// does nothing instead of interleaving clears and adds on the same collection.
        /// </summary>
        private bool _isUpdatingLicenses { get; set; }

        public LicensesViewModel()
        {
            RefreshTitle(AppResources.MyLicensesLabel);

            Customers = new ObservableCollection<CustomerIdentificationViewModel>();
            Licenses = new ObservableCollection<License>();

            // Blocks until the first load finishes, so both collections are filled before the
            // constructor returns.
            AsyncHelpers.RunSync(async () =>
            {
                await PopulateCustomersAndLicenses();
            });

            // Both handlers are marshalled to the main thread because they change collections the
            // UI is bound to.
            MessagingCenter.Subscribe<ICustomerApi>(this, "LoadDataFromDatabase", (app) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopulateCustomersAndLicenses();
                });
            });

            // Voided licenses are removed first, then both lists are rebuilt from the stored data.
            MessagingCenter.Subscribe<ICustomerApi>(this, "NewDataInDatabase", (app) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ProcessLicenseChanges();
                    await PopulateCustomersAndLicenses();
                });
            });
        }

        /// <summary>
        /// Compares the current customer's freshly fetched licenses with those on screen. A shown
        /// license that is now voided is removed; a license not yet shown is only logged, and
        /// adding it is left to the rebuild that follows. Does nothing when no customer is current
        /// or the fetch returns no customer or no licenses.
        /// </summary>
        public async Task ProcessLicenseChanges()
        {
            if (CurrentCustomerIdentification != null)
            {
                var customer = await App.CustomerApi.GetCustomerAsync(CurrentCustomerIdentification.CustomerId);

                if (customer != null && customer.Licenses != null)
                {
                    foreach (var license in customer.Licenses)
                    {
                        if (Licenses.Where(l => l.Id == license.Id).FirstOrDefault() == null)
                        {
                            if (!license.IsLicenseVoided)
                            {
                                App.AppLogger.LogDebug<TagsViewModel>($"The License with LicenseId: {license.Id} is valid and will show up on the list of licenses.");
                            }
                            else
                            {
                                App.AppLogger.LogWarning<TagsViewModel>($"The License with LicenseId: {license.Id} is Voided and will be prevented from showing in the list of licenses.");
                            }
                        }
                        else
                        {
                            if (license.IsLicenseVoided)
                            {
                                License? shownLicense = Licenses.Where(t => t.Id == license.Id).FirstOrDefault();

                                if (shownLicense != null)
                                {
                                    Licenses.Remove(shownLicense);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the customer data and the customer list; Licenses is left as it is.
        /// </summary>
        public void ResetCustomer()
        {
            CustomerData = null;
            Customers.ClearFix();
        }

        /// <summary>
        /// Repopulates after deleting so the lists match what is stored.
        /// </summary>
        public async Task DeleteLicenses()
        {
            await App.CustomerApi.DeleteLicensesAsync();
            await PopulateCustomersAndLicenses();
        }

        /// <summary>
        /// Returns a new Command on every read. It switches only when a current customer is loaded
        /// and the picked item's customer Id differs; picking the same customer, or a null item,
        /// leaves the licenses untouched.
        /// </summary>
        public ICommand ItemChangedCommand
        {
            get
            {
                return new Command<CustomerIdentificationViewModel>((item) =>
                {
                    if (CurrentCustomerIdentification?.Customer != null)
                    {
                        if (item != null)
                        {
                            if (item.Customer?.Id != CurrentCustomerIdentification.Customer?.Id)
                            {
                                CurrentCustomerIdentification = item;
                                PopulateLicenses(CurrentCustomerIdentification.Customer);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The base method fills Customers and returns the identification that becomes current;
        /// licenses are then rebuilt for that customer.
        /// </summary>
        public async Task PopulateCustomersAndLicenses()
        {
            CurrentCustomerIdentification = await PopulateCustomerAddressAndIdentification(Customers, CurrentCustomerIdentification);
            PopulateLicenses();
        }

        public void PopulateLicenses()
        {
            if (CurrentCustomerIdentification != null)
            {
                if (CurrentCustomerIdentification.Customer != null)
                {
                    PopulateLicenses(CurrentCustomerIdentification.Customer);
                }
            }
        }

        /// <summary>
        /// Refills Licenses with the customer's non-voided licenses ordered by EffectiveToDate,
        /// latest first, so a license that ends later is listed before one that ends sooner. An
        /// invalid customer or a null license list leaves the collection empty after the clear.
        /// </summary>
        private void PopulateLicenses(Customer? customer)
        {
            try
            {
                if (!_isUpdatingLicenses)
                {
                    _isUpdatingLicenses = true;
                    Licenses.ClearFix();

                    if (Models.Customer.IsValid(customer) && customer.Licenses != null)
                    {
                        foreach (var license in customer.Licenses.Where(l => !l.IsLicenseVoided).OrderByDescending(o => o.EffectiveToDate).ToList())
                        {
                            Licenses.Add(license);
                        }
                    }
                }
            }
            finally
            {
                _isUpdatingLicenses = false;
            }
        }
    }
}
