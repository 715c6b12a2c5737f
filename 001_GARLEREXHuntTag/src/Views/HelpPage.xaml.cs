/*
 * Shows one of three help PDFs and handles closing the page. `ShowPDF` adds a language prefix to
 * the file name and asks `DownloadPDFFileAsync` for a local copy in the app data directory. A
 * stored S3 ETag in `Preferences` decides whether the cached copy is kept or a new one is fetched.
 * On iOS the file loads into the web view; on Android it opens through the Essentials launcher.
 * The three buttons pick a document and disable the button for the one chosen. `Close_Clicked`
 * navigates back according to the current Shell location.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

using GARLEREX.HuntTag.CrossPlatform;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.Library.Helpers;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        /// <summary>
        /// Set as the binding context. `DownloadPDFFileAsync` sets `IsBusy` to true only just
        /// before a real download, and `ShowPDF` clears it when it finishes.
        /// </summary>
        readonly HelpViewModel _helpViewModel;

        public HelpPage()
        {
            InitializeComponent();

            BindingContext = _helpViewModel = new HelpViewModel();

            HandlePlatformBasedRequirements();
        }

        /// <summary>
        /// Returning false leaves back-button handling to the default page behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        // https://stackoverflow.com/questions/43864743/xamarin-forms-display-pdf-in-in-app-browser
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            App.LockAPISyncing();
            AppCenterService.Current.OpenedPage(this);

            // On Android no document opens on appearance, because opening one would launch an
            // external viewer. Instead all three buttons are enabled so the user can choose.
            if (Device.RuntimePlatform != Device.Android)
            {
                await ShowPDF(HelpWebView, "Arizona-E-Tag-General-Instructions.pdf");
            }
            else
            {
                SetButtonStatus(true, true, true);
            }
        }

        public async Task ShowPDF(WebView webView, string filename)
        {
            try
            {
                // Only the exact culture name "en-US" gets no prefix. For example, "es-MX" or even
                // "en-GB" turns "Arizona-E-Tag-App-Use.pdf" into "es-Arizona-E-Tag-App-Use.pdf".
                var languageCode = AppResources.Culture.Name == "en-US" ? string.Empty : "es-";

                // Download the most current
                filename = languageCode + filename;
                (bool successful, string cachedFilePath) = await DownloadPDFFileAsync(filename);

                // When no local copy is available, the web view keeps whatever it showed before.
                if (successful)
                {
                    AppCenterService.Current.OpenedHelpPDF(cachedFilePath);

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Xamarin.Essentials.Launcher.OpenAsync(
                            new OpenFileRequest()
                            {
                                File = new ReadOnlyFile(cachedFilePath),
                                Title = AppResources.AndroidHelpTitle
                            });
                    }
                    else
                    {
                        webView.Source = new UrlWebViewSource { Url = cachedFilePath };
                    }
                }

                _helpViewModel.IsBusy = false;
            }
            finally
            {
                // Also runs when an exception escapes the download or the launcher. Such an
                // exception then propagates to the `async void` caller.
                _helpViewModel.IsBusy = false;
            }
        }

        private void HandlePlatformBasedRequirements()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // If the current page is the TagsPage then do not use the device safe area. The device safe area is applied to the host tabbed page
                if (Shell.Current.CurrentState.Location.OriginalString.Contains("TagsPage") || Shell.Current.CurrentState.Location.OriginalString.Contains("LicensePage"))
                {
                    MainLayout.Margin = new Thickness(5, 40, 5, 5);
                }
                else
                {
                    MainLayout.Margin = new Thickness(5, 5, 5, 5);
                }
            }

            // At most one of the two views is shown. On a platform that is neither iOS nor
            // Android, both are hidden.
            HelpWebView.IsVisible = Device.RuntimePlatform == Device.iOS;
            AndroidPDFHelp.IsVisible = Device.RuntimePlatform == Device.Android;

            // General starts disabled because `OnAppearing` loads the general instructions on iOS.
            SetButtonStatus(false, true, true);
        }

        private static string GetEtagName(string filename)
        {
            // Example preference key: "AWSETag-es-Arizona-E-Tag-App-Use.pdf".
            return "AWSETag-" + filename;
        }

        private async Task<(bool hasBeenUpdated, string objectEtag)> HasPDFFileUpdated(string filename)
        {
            // Before the first successful download no tag is stored, so an empty string is passed
            // as the known ETag.
            var etag = Preferences.Get(GetEtagName(filename), string.Empty);
            return await S3Helper.HasS3ObjectBeenUpdated(Amazon.RegionEndpoint.USWest2, "garlerex-etag-public", filename, etag, Startup.AppOptions.AWSAccessKey, Startup.AppOptions.AWSSecretKey);
        }

        private async Task<(bool successful, string cachedFilePath)> DownloadPDFFileAsync(string filename)
        {
            bool forceDownload = false;
            string cachedFilePath = GetLocalFilename(filename);

            bool isNetworkOnline = App.ConnectivityTest.IsConnected;
            bool cachedFileExists = File.Exists(cachedFilePath);

            // When offline, no update check is made. The cached copy is used if it exists;
            // otherwise the unavailable alert is shown and failure is returned.
            if (!isNetworkOnline)
            {
                // Go with the cached file
                if (!cachedFileExists)
                {
                    await App.ShowAlertWithCancel(AppResources.HelpUnavailableTitle, AppResources.HelpUnavailableMessage);
                    return await Task.FromResult((false, string.Empty));
                }

                return (true, cachedFilePath);
            }

            (bool hasBeenUpdated, string objectEtag) = await HasPDFFileUpdated(filename);

            // Keep the cached file unless a newer one is available
            if (!hasBeenUpdated && !forceDownload)
            {
                // If the object is unchanged but the cached file is missing, execution falls
                // through to a fresh download.
                if (cachedFileExists)
                {
                    return (true, cachedFilePath);
                }
            }

            _helpViewModel.IsBusy = true;

            // clear the cookies before a download
            DependencyService.Get<IClearCookies>().ClearAllCookies();

            // The old copy is removed before fetching. If the download then fails, no cached file
            // remains, and the next offline visit shows the unavailable alert.
            if (cachedFileExists)
            {
                File.Delete(cachedFilePath);
            }

            // Go and get the file
            try
            {
                (bool successful, byte[] objectBytes) = await S3Helper.GetS3ObjectAsBytesAsync(App.AWSRegion, "garlerex-etag-public", filename, Startup.AppOptions.AWSAccessKey, Startup.AppOptions.AWSSecretKey);
                if (successful)
                {
                    File.WriteAllBytes(cachedFilePath, objectBytes);

                    // The new ETag is saved only after the bytes are written. A download that
                    // fails or throws keeps the previously stored tag.
                    Preferences.Set(GetEtagName(filename), objectEtag);

                    return (true, cachedFilePath);
                }
            }
            catch (HttpRequestException hrex)
            {
                // HTTP failures are only logged. Any other exception is also reported and shows
                // the unavailable alert. Both paths return failure with a null path.
                App.AppLogger.LogError<HelpPage>(hrex, "Displaying the Help PDF file {HelpPDFFile} failed.", cachedFilePath);
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"Displaying the Help PDF file HelpPDFFile: {cachedFilePath} failed.");
                await App.ShowAlertWithCancel(AppResources.HelpUnavailableTitle, AppResources.HelpUnavailableMessage);
            }

            return (false, null);
        }

        private static string GetLocalFilename(string filename)
        {
            // A null file name yields the app data directory itself.
            return Path.Combine(FileSystem.AppDataDirectory, filename ?? string.Empty);
        }

        /// <summary>
        /// The first matching branch wins. More specific routes are tested before the general
        /// `TagsPage` check, so a location containing both `TagsPage` and `TransportationForm`
        /// returns to the form.
        /// </summary>
        private async void Close_Clicked(object sender, EventArgs e)
        {
            // Return to the page the help page was opened from, otherwise open the tags page
            if (Shell.Current.CurrentState.Location.OriginalString.Contains("TagsNoDataPage"))
            {
                await App.GoToAsync($"/{Constants.RouteEnum.TagsNoDataPage}", false);
            }
            else if (Shell.Current.CurrentState.Location.OriginalString.Contains(Constants.RouteEnum.TransportationForm))
            {
                await App.GoToAsync($"//{Constants.RouteEnum.TagsPage}/{Constants.RouteEnum.TransportationForm}", false);
            }
            else if (Shell.Current.CurrentState.Location.OriginalString.Contains(Constants.RouteEnum.HunterTaggingQuestionnaire))
            {
                await App.GoToAsync($"//{Constants.RouteEnum.TagsPage}/{Constants.RouteEnum.HunterTaggingQuestionnaire}", false);
            }
            else if (Shell.Current.CurrentState.Location.OriginalString.Contains(Constants.RouteEnum.LicensePage))
            {
                await App.GoToAsync($"//{Constants.RouteEnum.LicensePage}", false);
            }
            else if (Shell.Current.CurrentState.Location.OriginalString.Contains(Constants.RouteEnum.TagsPage))
            {
                // Pops one level back to the page below.
                await App.GoToAsync("..", false);
            }
            else
            {
                await App.GoToAsync($"//{Constants.RouteEnum.TagsPage}", false);
            }
        }

        // Button and text event handlers follow...
        private async void GeneralButton_Clicked(object sender, EventArgs e)
        {
            // Disabling the button for the requested document stops it being reloaded while it is
            // shown; the other two stay enabled.
            SetButtonStatus(false, true, true);
            await ShowPDF(HelpWebView, "Arizona-E-Tag-General-Instructions.pdf");
        }

        private async void TaggingButton_Clicked(object sender, EventArgs e)
        {
            SetButtonStatus(true, false, true);
            await ShowPDF(HelpWebView, "Arizona-E-Tag-Tagging-Instructions.pdf");
        }

        private async void AppHelpButton_Clicked(object sender, EventArgs e)
        {
            SetButtonStatus(true, true, false);
            await ShowPDF(HelpWebView, "Arizona-E-Tag-App-Use.pdf");
        }

        private void SetButtonStatus(bool general, bool tagging, bool appHelp)
        {
            GeneralButton.IsEnabled = general;
            TaggingButton.IsEnabled = tagging;
            AppHelpButton.IsEnabled = appHelp;
        }
    }
}
