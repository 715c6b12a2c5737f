/*
 * Code-behind for the login page: it binds a new LoginViewModel, shows a busy indicator while a
 * login runs, and sends close and cancel back to the tags page. The indicator (RefreshStack) is
 * switched only through the "LoggingInMessage" messages from ICustomerApi, and is hidden when the
 * page is built and when a login starts. API syncing is unlocked on every exit path.
 */
using System;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.ViewModels;
using Microsoft.IdentityModel.Tokens;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResources = GARLEREX.HuntTag.Resources.AppResources;

namespace GARLEREX.HuntTag.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor as the binding context; OnAppearing calls InitializeForm on
        /// it each time the page is shown.
        /// </summary>
        private readonly LoginViewModel _loginViewModel;

        public LoginPage()
        {
            InitializeComponent();

            BindingContext = _loginViewModel = new LoginViewModel
            {

            };
            Resources["CustomerIdentificationFrameStyle"] = Helpers.ResourceManager.ParentCustomerStyle;
            RefreshStack.IsVisible = false;

            HandleiOSActivityScaling();

            // The message can come from any thread, so the UI update runs directly only on the
            // main thread and is otherwise queued onto it.
            MessagingCenter.Subscribe<ICustomerApi, bool>(this, "LoggingInMessage", (app, isLoggingIn) =>
            {
                if (MainThread.IsMainThread)
                {
                    UpdateLoggingIn(isLoggingIn);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { UpdateLoggingIn(isLoggingIn); });
                }

            });
        }

        private void HandleiOSActivityScaling()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Since the iOS ActivityIndicator is so small by default, adjust accordingly
                var animator = new Helpers.AnimationHelper();
                animator.Scale(LoginProgressActivity, 1.5, 100);
            }
        }

        private void UpdateLoggingIn(bool isLoggingIn)
        {
            RefreshStack.IsVisible = isLoggingIn;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _loginViewModel.InitializeForm();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This covers every way the page can leave, not only Close and Cancel, which also
            // unlock before navigating.
            App.UnlockAPISyncing();
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            App.UnlockAPISyncing();
            await ClosePage();
        }

        private static async Task ClosePage()
        {
            // The customer fetch is started but not awaited, so navigation goes ahead without
            // waiting for it to finish.
            App.CustomerApi.ForceRetrievingCustomerAsync();

            await NavigateBack();
        }

        private static async Task NavigateBack()
        {
            App.AppLogger.LogDebug<LoginPage>("Close LoginPage");

            await App.GoBackToTagsPage();
            // The no-data page is pushed modally, without animation, on top of whatever page the
            // shell shows after going back.
            await Shell.Current.CurrentPage.Navigation.PushModalAsync(new TagsNoDataPage(), false);
        }

        private async void PortalAccount_Clicked(object sender, EventArgs e)
        {
            await AppShell.LaunchWebPage(Startup.AppOptions.PortalLoginPage);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            App.UnlockAPISyncing();
            await ClosePage();
        }

        private async void LoginButton_Clicked(object sender, EventArgs e)
        {
            // Both flags must be true; otherwise the user gets an alert. If CanPerformAction
            // returns false, nothing happens.
            if (App.AppLoginAllowed && App.APIRequestsAreAllowed)
            {
                var allowAction = await App.CanPerformAction();

                if (allowAction)
                {
                    App.AppLogger.LogDebug<LoginPage>("Started Login");
                    Helpers.AppCenterService.Current.CustomerLoginAttempt(_loginViewModel.Username);

                    // The indicator is hidden before InitiateLogin and is shown again only by a
                    // later "LoggingInMessage".
                    RefreshStack.IsVisible = false;
                    _loginViewModel.ConnectedToCustomerAccount = false;
                    _loginViewModel.InitiateLogin();
                }
            }
            else
            {
                App.AppLogger.LogDebug<LoginPage>("API Login Blocked");
                await App.ShowAlert(AppResources.LoginUnavailableTitle, AppResources.LoginUnavailableMessage);
            }
        }

        private void HideShowPassword_Clicked(object sender, EventArgs e)
        {
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any typing clears the login message shown to the user.
            _loginViewModel.UpdateLoginMessage(string.Empty);
        }
    }
}
