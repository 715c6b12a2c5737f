/*
 * Shows a refresh message with a progress bar that fills in two linear one-second steps, 0 to 0.5
 * and then 0.5 to 1, before the bar is swapped for a Close button. Closing goes back to
 * TagsNoDataPage. On Android and Tizen it pops the current modal page and pushes a new
 * TagsNoDataPage modally. Elsewhere it hands App.HandleTagsNoDataNavigation a relative route whose
 * PassbackParameter=Reload makes that page refresh its content.
 */
using System;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefreshPage
    {
        public RefreshPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The message is read each time the page appears, so it follows the latest value of
            // App.RefreshMessage.
            CloseLabel.Text = App.RefreshMessage;
            Close.Text = AppResources.Close;

            // Reset to zero, with the bar shown and Close hidden, because the page can appear
            // again, and the bar would otherwise start already full, hidden and with Close shown.
            RefreshProgress.Progress = 0;
            RefreshProgress.IsVisible = true;
            Close.IsVisible = false;
            await RefreshProgress.ProgressTo(0.5, 1000, Easing.Linear);
            await RefreshProgress.ProgressTo(1, 1000, Easing.Linear);
            // These two lines run only after both animations finish, about two seconds after
            // appearing, so Close stays hidden for the whole animation.
            RefreshProgress.IsVisible = false;
            Close.IsVisible = true;
        }

        async void Close_Clicked(object sender, EventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.Tizen)
                await PopPushMethod();
            else
                RelativeBackNavigationMethod();
        }

        static void RelativeBackNavigationMethod()
        {
            App.AppLogger.LogDebug<LoginPage>("Close Page Using Relative Back Navigation");
            App.HandleTagsNoDataNavigation(true, "/TagsNoDataPage?PassbackParameter=Reload", "RelativeBackNavigationMethod");
        }

        static async Task PopPushMethod()
        {
            App.AppLogger.LogDebug<LoginPage>("Close Page Using Pop/Push Method");
            // The pop comes before the push, so the new TagsNoDataPage takes the place of the top
            // modal page instead of stacking above it.
            await Shell.Current.CurrentPage.Navigation.PopModalAsync(false);
            await Shell.Current.CurrentPage.Navigation.PushModalAsync(new TagsNoDataPage(), false);
        }
    }
}
