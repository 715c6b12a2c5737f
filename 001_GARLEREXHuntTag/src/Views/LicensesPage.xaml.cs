/*
 * Code-behind for a page that shows one customer at a time and that customer's licenses, all held
 * in a LicensesViewModel used as the binding context. Swipes and taps move a shared position index
 * that wraps at both ends. ScrollToCustomerPosition then makes the customer at that index current,
 * picks the parent or dependent frame style, and reloads licenses. When App.LicenseResetRequired
 * is set, OnAppearing resets and repopulates the data and returns to the first customer.
 * App.LockAPISyncing and App.UnlockAPISyncing calls are tied to the page's appear and disappear
 * events.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.Library.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensesPage : ContentPage {

        /// <summary>
        /// Static, so the index is shared by every LicensesPage instance and persists when the page
        /// is created again.
        /// </summary>
        private static int _currentCustomerPosition = 0;
        private readonly LicensesViewModel _licensesViewModel;
        
        public LicensesViewModel LicensesViewModel => _licensesViewModel;


        public LicensesPage() {

            InitializeComponent();

            // The same view model instance is both the binding context and the object the handlers
            // change.
            BindingContext = _licensesViewModel = new LicensesViewModel();

            // Does nothing if Customers is still empty, because of the bounds check in
            // ScrollToCustomerPosition.
            ScrollToCustomerPosition(0);
            // This runs after the initial scroll, so the page starts with the parent style
            // whatever that scroll chose.
            Resources["CustomerIdentificationFrameStyle"] =
                ResourceManager.ParentCustomerStyle;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            App.LockAPISyncing();
            AppCenterService.Current.OpenedPage(this);
            // Order matters here: reset first, then repopulate, then scroll to position 0 so the
            // current customer comes from the new list. The flag is cleared last, inside the
            // delegate passed to AsyncHelpers.RunSync.
            if (App.LicenseResetRequired) {
                ResetCustomer();
                AsyncHelpers.RunSync(async () => { await _licensesViewModel.PopulateCustomersAndLicenses();
                    ScrollToCustomerPosition(0); 
                    App.LicenseResetRequired = false;
                });
            }
            // InternalForceLayoutUpdate calls App.UnlockAPISyncing, so it undoes the lock taken at
            // the start of OnAppearing.
            InternalForceLayoutUpdate();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.UnlockAPISyncing();
        }

        private void InternalForceLayoutUpdate() {
            App.UnlockAPISyncing();
        }

        public void ResetCustomer() {            
            _licensesViewModel.ResetCustomer();            
        }

        /// <summary>
        /// Moves one person forward or back and wraps at either end: with 3 people, position 2
        /// becomes 0 going forward and position 0 becomes 2 going back.
        /// </summary>
        private void HandlePositionChange(int change) {
            // With an empty list, a change of 1 gives 0 here. A change of -1 goes to the else
            // branch, gives -1, and Math.Max sets it back to 0, so the index is never negative.
            if (_currentCustomerPosition + change >= LicensesViewModel.Customers.Count) _currentCustomerPosition = 0;
                else {
                _currentCustomerPosition += change;
                if (_currentCustomerPosition >= LicensesViewModel.Customers.Count) _currentCustomerPosition = 0;
                if (_currentCustomerPosition < 0) _currentCustomerPosition = Math.Max(LicensesViewModel.Customers.Count - 1, 0);
            }
        }

        private void SwipeCustomerRight_Swiped(object sender, SwipedEventArgs e) {
            App.AppLogger.LogDebug($"{nameof(SwipeCustomerRight_Swiped)} - Current Position: {_currentCustomerPosition}");
            // A swipe right, like a tap, moves forward one customer, while a swipe left moves back
            // one.
            HandlePositionChange(1);
            App.AppLogger.LogDebug($"{nameof(SwipeCustomerRight_Swiped)} - New Position: {_currentCustomerPosition}");
            ScrollToCustomerPosition(_currentCustomerPosition);
        }

        private void SwipeCustomerLeft_Swiped(object sender, SwipedEventArgs e) {
            App.AppLogger.LogDebug($"{nameof(SwipeCustomerLeft_Swiped)} - Current Position: {_currentCustomerPosition}");
            HandlePositionChange(-1);            
            App.AppLogger.LogDebug($"{nameof(SwipeCustomerLeft_Swiped)} - New Position: {_currentCustomerPosition}");
            ScrollToCustomerPosition(_currentCustomerPosition);
        }

        private void CustomersTap_Tapped(object sender, EventArgs e) {
            App.AppLogger.LogDebug($"{nameof(CustomersTap_Tapped)} - Current Position: {_currentCustomerPosition}");
            HandlePositionChange(1);
            App.AppLogger.LogDebug($"{nameof(CustomersTap_Tapped)} - New Position: {_currentCustomerPosition}");
            ScrollToCustomerPosition(_currentCustomerPosition);
        }

        private void ScrollToCustomerPosition(int position) {

            // Positions at or beyond the count are ignored, so the current customer, style and
            // licenses all stay as they were.
            if (position < LicensesViewModel.Customers.Count) {
                _currentCustomerPosition = position;
                var customer = LicensesViewModel.Customers.Count - 1 < position ? null : LicensesViewModel.Customers[position];
                LicensesViewModel.CurrentCustomerIdentification = customer;
                    
                App.AppLogger.LogDebug($"{nameof(ScrollToCustomerPosition)} - " +
                    $"{GeneralHelper.FormatWithNewLineTabs(2, 1)}CUSTOMER CHANGE" +
                    $"{GeneralHelper.FormatWithNewLineTabs(1, 1)}Position: {position}, " +
                    $"{GeneralHelper.FormatWithNewLineTabs(1, 1)}CustomerId: {LicensesViewModel.CurrentCustomerIdentification.CustomerId}, " +
                    $"{GeneralHelper.FormatWithNewLineTabs(1, 1)}FullName: {LicensesViewModel.CurrentCustomerIdentification.Customer.FullName()} " +
                    $"{GeneralHelper.FormatWithNewLineTabs(1, 1)}FullAddress: {LicensesViewModel.CurrentCustomerIdentification.FullAddress}");
                // The customer's IsParent value chooses which frame style the page shows.
                if (customer.IsParent) {
                    Resources["CustomerIdentificationFrameStyle"] =
                        ResourceManager.ParentCustomerStyle;
                }
                else {
                    Resources["CustomerIdentificationFrameStyle"] =
                        ResourceManager.DependentCustomerStyle;
                }
                // This is called only after CurrentCustomerIdentification is assigned and the
                // frame style is set.
                LicensesViewModel.PopulateLicenses();
            } 
        }

        private async void ToolbarHelp_Clicked(object sender, EventArgs e) {
            // The toolbar help button navigates with App.GoToAsync to the HelpPage route.
            await App.GoToAsync("HelpPage?HelpPage", false);
        }
    }
}
