/*
 * Offers login, login help, a language switch, diagnostics and the Shell flyout. UpdatePageContent
 * refreshes its texts and the view model's connected-to-customer state. It runs on construction,
 * on every appearance, and when navigation passes PassbackParameter=Reload.
 */
using System;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(PassbackParameter), nameof(PassbackParameter))]
    public partial class TagsNoDataPage : ContentPage
    {
        readonly TagsNoDataViewModel _tagsNoDataViewModel;

        string _passbackParameter;
        public string PassbackParameter
        {
            set
            {
                _passbackParameter = value;

                // Only the exact value Reload triggers a refresh; any other value is just stored.
                if (_passbackParameter == "Reload")
                    UpdatePageContent();
            }
        }

        public TagsNoDataPage()
        {
            InitializeComponent();
            // The view model has to exist before UpdatePageContent runs, because that method calls
            // into it.
            BindingContext = _tagsNoDataViewModel = new TagsNoDataViewModel();
            UpdatePageContent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.UnlockAPISyncing(); //Force unlock here so if the user is returning from LoginPage pressing back after a login or logout, we unlock API syncing
            UpdatePageContent();
        }

        /// <summary>
        /// Only assigns texts, one view model update and visibility, so each of the repeated calls
        /// from the constructor, the setter and OnAppearing gives the same result.
        /// </summary>
        void UpdatePageContent()
        {
            ChangeLanguageButton.Text = AppShell.LanguageForCulture;

            // App.IsValidCustomerId is read again on each call, so a login or logout made
            // elsewhere shows up the next time the page refreshes.
            _tagsNoDataViewModel.UpdateConnectedToCustomerAccount(App.IsValidCustomerId);

            LoginHelp.Text = AppResources.LoginHelpButton;
            LoginButton.Text = AppResources.PortalAccountLoginButton;
            
            ShowLanguageAndHelpButtons();
        }

        void ShowLanguageAndHelpButtons()
        {
            ChangeLanguageButton.IsVisible = true;
            LoginHelp.IsVisible = true;
        }

        async void Login_Clicked(object sender, EventArgs e)
        {
            await App.GoToAsync("LoginPage", false);
        }

        async void LoginHelp_Clicked(object sender, EventArgs e)
        {
            await App.GoToAsync("HelpPage", false);
        }

        void Flyout_Clicked(object sender, EventArgs e)
        {
            // Flips the current state, so the same button both opens and closes the flyout.
            Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;
        }

        async void ChangeLanguage_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // refresh is false, so the shell is kept and only this page's texts are refreshed
            // through the callback.
            await AppShell.UpdateLanguageAsync(toogle: true, "en-US", refresh: false, () =>
            {
                UpdatePageContent();
            });
        }

        async void ChangeLanguageButton_Clicked(object sender, EventArgs e)
        {
            // Same call as the checkbox handler, so the button and the checkbox switch the
            // language the same way.
            await AppShell.UpdateLanguageAsync(toogle: true, "en-US", refresh: false, () =>
            {
                UpdatePageContent();
            });
        }

        void DiagnosticsButton_Clicked(object sender, EventArgs e)
        {
            App.CurrentAppShell.DiagnosticsMenu();
        }
    }
}
