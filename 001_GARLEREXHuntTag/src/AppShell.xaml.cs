using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.Settings;
using GARLEREX.HuntTag.Style.Fonts;
using GARLEREX.HuntTag.Views;
using GARLEREX.Library.Helpers;
using Microsoft.AppCenter.Crashes;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GARLEREX.HuntTag;

public partial class AppShell : Shell
{
    private MenuItem? _diagnosticsMenu;

    private static CultureInfo cultureEN_US = new("en-US");
    private static CultureInfo cultureES = new("es");

    #region App-Setup Event Handlers

    public AppShell()
    {
        InitializeComponent();

        // Register any routes before the view is rendered
        RegisterRoutes();

        // Handle which theme was set previously by the customer
        HandleCurrentTheme();

        // Handle which language was default set previously by the customer
        HandleDefaultLanguage();

        // Refresh the menu items with the localized language
        RefreshMenuLanguage(this);

        // Check if Getting Customer Data so menu item is visible
        AddCustomerOptionsMenu();

        // Remove the Diagnostics menu item
        RemoveMenuItem(AppResources.Diagnostics);
    }

    protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        base.OnNavigating(args);

        // Track navigating away from the questionnaire and transportation pages
        if (args.Current is not null && args.Current.Location is not null)
        {
            // The location is the page being left. Only these four form and review routes are
            // logged, and every other navigation passes through untouched.
            switch (args.Current.Location.OriginalString)
            {
                case "//TagsPage/HunterTaggingQuestionnaire":
                    AppCenterService.Current.LogNavigation("NavigateBackFromHunterTaggingQuestionnaire");
                    break;

                case "//TagsPage/HunterTaggingQuestionnaire/HunterTaggingQuestionnaireReview":
                    AppCenterService.Current.LogNavigation("NavigateBackFromHunterTaggingQuestionnaireReview");
                    break;

                case "//TagsPage/TransportationForm":
                    AppCenterService.Current.LogNavigation("NavigateBackFromTransportation");
                    break;

                case "//TagsPage/TransportationForm/TransportationFormReview":
                    AppCenterService.Current.LogNavigation("NavigateBackFromTransportationReview");
                    break;
            }
        }
    }

    public void HandleDiagnostics(string caller)
    {
        try
        {
            // Exceptions from the removal are only logged, so callers never see them.
            App.CurrentAppShell.RemoveDiagnosticsMenu();
        }
        catch (Exception e)
        {
            App.HandleException(e, $"Exception in {caller} removing the Diagnostics menu.");
        }
    }

    public void RemoveAdditionalMenuItems()
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            RemoveMenuItem(AppResources.LoginTitle);
        });
    }
    public void RestoreDiagnosticsMenu()
    {
        if (App.CurrentAppShell is not null)
        {
            // Shell.Items can only be changed on the UI thread. Running inline when already on it
            // keeps the change synchronous for UI-thread callers, and other callers have the
            // change posted.
            if (MainThread.IsMainThread)
            {
                App.CurrentAppShell.AddDiagnosticsMenu();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.CurrentAppShell.AddDiagnosticsMenu();
                });
            }
        }
    }

    /// <summary>
    /// Puts the Diagnostics item back at the end of the flyout when no item with its localized
    /// title is there.
    /// </summary>
    public void AddDiagnosticsMenu()
    {
        if (Items.Where(i => i.Title == AppResources.Diagnostics).FirstOrDefault() is not null)
        {
            return;
        }

        _diagnosticsMenu = new MenuItem { Text = AppResources.Diagnostics, IconImageSource = DefinedFonts.Diagnostics };
        _diagnosticsMenu.Clicked += DiagnosticsItem_Clicked;
        Items.Add(_diagnosticsMenu);
    }

    public void RemoveDiagnosticsMenu()
    {
        // Removal is only attempted when a shell item with the localized Diagnostics title exists.
        // This makes repeated calls harmless once the item has been removed.
        if (App.CurrentAppShell is not null && Items.Where(i => i.Title == AppResources.Diagnostics).FirstOrDefault() is not null)
        {
            if (MainThread.IsMainThread)
            {
                App.CurrentAppShell.RemoveMenuItem(AppResources.Diagnostics);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.CurrentAppShell.RemoveMenuItem(AppResources.Diagnostics);
                });
            }
        }
    }

    #endregion

    #region Language Methods

    public static async Task UpdateLanguageAsync(bool toogle, string defaultCulture, bool refresh = false, Action? completed = null)
    {
        try
        {
            // The work runs on the main thread and this method waits for it, so the catch below
            // also sees exceptions thrown while the culture changes.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // Clean the resource cache
                AppResources.Culture.ClearCachedData();

                string currentUICulture = defaultCulture;

                // Toggle the culture if that was the intent
                if (toogle)
                {
                    // The toggle flips between exactly two cultures. Any culture other than
                    // "en-US", including a stored neutral "es", toggles to "en-US", and "en-US"
                    // toggles to "es".
                    currentUICulture = (AppResources.Culture.Name == "en-US" ? "es" : "en-US");
                    Shell.Current.FlyoutIsPresented = false;

                    // Update the user stored language for later
                    await SecureSettings.SetDefaultLanguage(currentUICulture);

                    // Since the user changed it, track it in App Center
                    AppCenterService.Current.ChangedLanguage(currentUICulture);
                }

                CultureInfo newCulture = new(currentUICulture);
                Thread.CurrentThread.CurrentUICulture = newCulture;
                AppResources.Culture = newCulture;

                // Update the Flyout menu items with the new culture
                RefreshMenuLanguage(App.CurrentAppShell);

                // Refresh the page, if needed
                if (refresh)
                {
                    await App.ForceRefresh(AppResources.RefreshCloseLabel);
                }
                else
                {
                    completed?.Invoke();
                }
            });
        }
        catch (Exception e)
        {
            string json = GeneralHelper.NewtonsoftJsonStringify(e);
            string information = $"Failed updating Language. Exception: {json}";

            App.HandleException(e, information);
            await App.ShowAlert(AppResources.ChangeLanguageFailureTitle, AppResources.ChangeLanguageFailureMessage);
        }
    }

    public static void RefreshMenuLanguage(AppShell? appShell)
    {
        if (appShell is not null)
        {
            appShell.UpdateFlyoutItemText(appShell.TagsPageFlyoutItem, nameof(AppResources.MyTagsLabel));
            appShell.UpdateFlyoutItemText(appShell.LicensesFlyoutItem, nameof(AppResources.CurrentLicensesLabel));
            UpdateMenuItem(appShell.LoginMenuItem, nameof(AppResources.LoginTitle), null);
            UpdateMenuItem(appShell.HomePageItem, nameof(AppResources.HomePageMenu));
            UpdateMenuItem(appShell.TransferTagPageItem, nameof(AppResources.TransferTagPageMenu));
            UpdateMenuItem(appShell.ThresholdClosuresPageItem, nameof(AppResources.ThresholdClosuresPageMenu));
            UpdateMenuItem(appShell.PurchaseLicenseItem, nameof(AppResources.PurchaseLicenseMenu));

            // "HelpMenu" is passed as a literal key, so it is not checked against the resources at
            // compile time.
            appShell.UpdateFlyoutItemText(appShell.HelpMenuItem, "HelpMenu");

            // Update the Theme and Language Menu Items
            UpdateMenuItem(appShell.ToggleLightDark, nameof(AppResources.ToggleDarkMenu));
            // The language toggle label is always read from the culture currently in use, not the
            // target culture, so the entry reads in the language the hunter currently sees.
            CultureInfo culture = (AppResources.Culture.Name == "en-US" ? cultureEN_US : cultureES);
            UpdateMenuItem(appShell.ToggleLanguage, nameof(AppResources.SwitchLanguage), culture);
            UpdateMenuItem(appShell.AppInfoItem, nameof(AppResources.Settings));
            UpdateMenuItem(appShell.AboutApp, nameof(AppResources.AboutTitle));
            UpdateMenuItem(appShell.DiagnosticsMenuItem, nameof(AppResources.Diagnostics));
            UpdateMenuItem(appShell.DisconnectPortalAccount, nameof(AppResources.DisconnectPortalAccount));
        }
    }

    public static void UpdateMenuItem(MenuItem menu, string name, CultureInfo? culture = null)
    {
        if (culture is null)
        {
            culture = AppResources.Culture;
        }

        string? translation = AppResources.ResourceManager.GetString(name, culture);
        menu.Text = translation;
    }

    public void UpdateFlyoutItemText(FlyoutItem flyoutItem, string name)
    {
        string? translation = AppResources.ResourceManager.GetString(name, AppResources.Culture);
        flyoutItem.Title = translation;
    }

    /// <summary>
    /// The label names the other language, so it is Spanish text while the app is in English and
    /// English text while it is in Spanish. RemoveMenuItem relies on this to find the toggle item
    /// by title.
    /// </summary>
    public static string LanguageForCulture => AppResources.Culture.Name == "en-US" ? "Cambiar Al Español" : "Change To English";

    #endregion

    #region Shared Methods

    public static async Task LaunchWebPage(string webPage)
    {
        if (App.ConnectivityTest.IsConnected)
        {
            AppCenterService.Current.OpenedWebsite(webPage);
            await Browser.OpenAsync(webPage, BrowserLaunchMode.SystemPreferred);
        }
        else
        {
            AppCenterService.Current.NoInternet(Shell.Current.CurrentPage);
            await App.ShowAlert(AppResources.NoConnection, AppResources.ConnectionUnavailable);
        }
    }

    #endregion

    #region Shared or Internal Methods

    public void CustomerOptionsMenu()
    {
        Device.BeginInvokeOnMainThread(async () =>
        {
            // Customer Options Page
            string[] buttons = new string[]
            {
                "Toggle Second Hunt",
                "Clear Customer",
                "Set Fake Current Date",
                "Clear Fake Date",
                ("Toggle Get Data (" + (App.ProcessServerRequests ? "On" : "Off") + ")"),
                "Trigger Crash",
                "Get Crash",
                "Show Device and Customer Access Token",
                "Enter Customer Id"
            };

            string action = await DisplayActionSheet("Select Option", "Cancel", null, buttons);
            switch (action)
            {
                case "Toggle Second Hunt":
                    await ToggleAddSecondHunt();
                    break;

                case "Clear Customer":
                    await ClearCustomer(true, true, "", App.CurrentCustomerId);
                    break;

                case "Set Fake Current Date":
                    await ChangeCurrentDate();
                    break;

                case "Clear Fake Date":
                    await ClearCurrentDate();
                    break;

                // This case matches on the prefix because the button text carries the current
                // On/Off state, so an exact string case would never match.
                case string toggleGetData when toggleGetData.StartsWith("Toggle Get Data"):
                    await TurnOffGetData();
                    break;

                case "Trigger Crash":
                    if (await DisplayAlert("Trigger Crash", "Would you like to trigger a crash? After the app crashes, open it and an email should be sent with the database.", "Yes", "No"))
                    {
                        Crashes.GenerateTestCrash();
                    }
                    break;

                case "Get Crash":
                    // Special Hidden Debug Mode feature to force reading a crash report on start of the app (without requiring a crash and debugger)
                    // Typically only used for testing or in unusual circumstances to retrieve file contents
                    await Task.Factory.StartNew(async () =>
                    {
                        await HandleAppCrash();
                    });
                    break;

                case "Show Device and Customer Access Token":
                    await ShowCustomerAccessToken();
                    break;

                case "Enter Customer Id":
                    await EnterCustomerId();
                    break;
            }
        });
    }

    public async Task HandleAppCrash()
    {
        try
        {
            // This only acts when App Center recorded a crash in the previous session. The email
            // is sent only after the hunter agrees.
            if (await Crashes.HasCrashedInLastSessionAsync())
            {
                ErrorReport? crashReport = await Crashes.GetLastSessionCrashReportAsync();
                if (await DisplayAlert(AppResources.GeneralCrashTitle, AppResources.GeneralCrashMessage, AppResources.Yes, AppResources.No))
                {
                    await SendElectronicCommunicationHelper.SendCrashEmailAsync(crashReport);
                }
            }
        }
        catch (Exception e)
        {
            // Catch any exception so it can be logged to the AppCenter, this really should never occur, but will be logged just in case
            AppCenterService.Current.FatalApplicationException(e, "Fatal Crash Detected");
        }
    }

    public void DiagnosticsMenu()
    {
        Device.BeginInvokeOnMainThread(async () =>
        {
            string[] buttons = new string[]
            {
                "About",
                "App Info",
                "Reset Database",
                "Email Database/Log File",
                "Show Device and Customer Access Token"
            };

            string action = await DisplayActionSheet("Select Option", AppResources.Cancel, null, buttons);
            switch (action)
            {
                case "About":
                    await ShowAbout();
                    break;                

                case "App Info":
                    AppInfo.ShowSettingsUI();
                    break;

                case "Reset Database":
                    await ClearCustomer(true);
                    break;

                case "Email Database/Log File":
                    await SendElectronicCommunicationHelper.SendDatabaseEmailAsync(this, "TagsNoDataPage");
                    break;

                case "Show Device and Customer Access Token":
                    await ShowCustomerAccessToken();
                    break;
            }
        });
    }

    public static async Task ShowCustomerAccessToken()
    {
        string deviceId = App.UniqueDeviceId;
        string customerToken = await SecureSettings.GetAPIJWT();

        await App.ShowAlert("Show Device and Customer Access Token", "DeviceId" + GeneralHelper.FormatWithNewLineTabs(1) + deviceId + GeneralHelper.FormatWithNewLineTabs(2) + customerToken);
    }

    public static async Task TurnOffGetData()
    {
        App.ProcessServerRequests = !App.ProcessServerRequests;

        // Confirm the customer everything is ready from here
        await App.ShowAlert("GetCustomerData Status", $"GetCustomerData is enabled: {App.ProcessServerRequests}");
    }

    public static async Task ToggleAddSecondHunt()
    {
        // Turn the Add Second Hunt on or off
        bool newVal = await SecureSettings.ToggleAddSecondHunt();

        // Ask the customer api to reload the data from the database (do not request from the web portal server)
        MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "LoadDataFromDatabase");

        if (newVal)
        {
            await App.ShowAlert("Fake Second Hunts Enabled", "The Fake Second Hunts have been enabled.");
        }
        else
        {
            await App.ShowAlert("Fake Second Hunts Disabled", "The Fake Second Hunts have been disabled.");
        }
    }

    public static async Task ClearCurrentDate()
    {
        // Remove the stored date
        SecureSettings.RemoveCurrentDate();

        // Refresh the page
        await App.GoToAsync("///TagsPage?Action=ReloadData", false);

        // Confirm the customer everything is ready from here
        await App.ShowAlert("Fake Date Cleared", $"The Fake Date has been cleared and is now: [{App.CurrentDate.ToShortDateString()}].");
    }

    public static async Task ClearCustomer(bool refresh, bool clearLoggedInSuccessfully = true, string refreshMessage = "", int databaseCustomerId = 0)
    {
        // On the UI thread the reset is pushed onto a background task. StartNew with an async
        // lambda returns a Task<Task>, which is unwrapped so this await waits for SetupCustomer
        // to complete and sees its exceptions.
        if (MainThread.IsMainThread)
        {
            // Although unlikely, this could cause the UI to lock up for a second or so it is better to perform everything in the background before updating the UI
            await Task.Factory.StartNew(async () =>
            {
                await SetupCustomer(true, refresh, clearLoggedInSuccessfully, refreshMessage, databaseCustomerId);
            }).Unwrap();
        }
        else
        {
            // Since we are in a background thread already, allow the call to perform it inline since the customer api will already be a background operation and fire an update event when data is updated
            await SetupCustomer(true, refresh, clearLoggedInSuccessfully, refreshMessage, databaseCustomerId);
        }
    }

    public static async Task InitializeCustomer(bool refresh, bool clearLoggedInSuccessfully = true, string refreshMessage = "", int databaseCustomerId = 0)
    {
        await SetupCustomer(false, refresh, clearLoggedInSuccessfully, refreshMessage, databaseCustomerId);
    }

    public static async Task ClearPageData(Page? currentPage, bool setCustomerConnectedTo)
    {
        if (currentPage is TagsPage tagsPage)
        {
            tagsPage.ResetCustomer();
            tagsPage.TagsViewModel.ConnectedToCustomerAccount = setCustomerConnectedTo;
            tagsPage.TagsViewModel.UpdateFakeDate();
            await tagsPage.TagsViewModel.PopulateCustomersAndTagsAsync();
            tagsPage.ForceLayoutUpdate();

            // Notify the TagsPage it can show the top-level menu items again
            MessagingCenter.Send<ICustomerApi, bool>(App.CustomerApi, "EnableTagsTopLevelView", true);
        }

        if (currentPage is LicensesPage licensesPage)
        {
            licensesPage.ResetCustomer();
            licensesPage.LicensesViewModel.ConnectedToCustomerAccount = setCustomerConnectedTo;
            await licensesPage.LicensesViewModel.PopulateCustomersAndLicenses();
        }
    }

    public static async Task HardReloadCustomer()
    {
        // Load the current customer and check to see if the ViewModel has been initialized
        int customerId = App.CurrentCustomerId;
        // Customer ids of 0 or less mean no customer is loaded, so nothing is reloaded for them.
        if (Application.Current.MainPage is not null &&
            customerId > 0)
        {
            // Reload the customer, first retrieving the one from the API
            await InitializeCustomer(false /* have it refresh on reload */, false /* do not clear any logged in success */, string.Empty, customerId);

            // Clear the page of the current data
            await ClearPageData((Application.Current.MainPage as Shell)?.CurrentPage, App.IsValidCustomerId);

            // Force a reload from the server
            await App.CustomerApi.RetrieveCustomerAsync(customerId);

            // Update the TagApi
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "LoadDataFromDatabase");
        }
    }

    public static async Task ChangeCurrentDate()
    {
        // Before anything, close the flyout
        Shell.Current.FlyoutIsPresented = false;

        DateTime currentdateTime = App.CurrentDate;
        // The default value is the current (possibly fake) date. Any input DateTime.TryParse
        // accepts is stored as typed, not normalized.
        string? overrideDate = await Shell.Current.CurrentPage.DisplayPromptAsync("Enter Date", "Enter Override Date: [MM/DD/YYYY]", "OK", "Cancel", null, -1, Keyboard.Text, $"{currentdateTime:MM/dd/yyyy}");

        // NOTE: You need to enter both the date and time otherwise you'll get mismatching dates (UTC and non-UTC, not specifying a time chooses 00:00:00)
        if (!string.IsNullOrEmpty(overrideDate))
        {
            if (DateTime.TryParse(overrideDate, out _))
            {
                await SecureSettings.SetCurrentDate(overrideDate);

                // Refresh the page
                await App.GoToAsync("///TagsPage?Action=ReloadData", false);

                await App.ShowAlert("Fake Date", $"The Fake Date has been set and is now: [{overrideDate}].");
            }
            else
            {
                await App.ShowAlert("Invalid Date", "An invalid date was entered, enter a new date in the format [MM/DD/YYYY].");
                // An invalid entry re-prompts recursively until the hunter enters a valid date or
                // cancels.
                await ChangeCurrentDate();
            }
        }
    }

    #endregion

    #region Internal Methods

    private void RemoveMenuItems()
    {
        try
        {
            // Remove unneeded items for 1.0
            HelpMenuItem.IsVisible = false;
            LicensesFlyoutItem.IsVisible = false;
            RemoveMenuItem("Customer Options");

            RemoveMenuItem(AppResources.HomePageMenu);
            RemoveMenuItem(AppResources.TransferTagPageMenu);
            RemoveMenuItem(AppResources.ThresholdClosuresPageMenu);
            RemoveMenuItem(AppResources.PurchaseLicenseMenu);
            RemoveMenuItem(AppResources.ToggleDarkMenu);
            RemoveMenuItem(LanguageForCulture);
            RemoveMenuItem(AppResources.Settings);
            RemoveMenuItem(AppResources.AboutTitle);
            RemoveMenuItem(AppResources.DisconnectPortalAccount);

            // No longer used end-user item
            RemoveMenuItem(AppResources.Diagnostics);
        }
        catch (Exception e)
        {
            App.HandleException(e, "Exception in RemoveMenuItems removing the menu items.");
        }
    }

    private void RemoveMenuItem(string title)
    {
        try
        {
            // Items are matched by their current localized Title. So a removal must run after
            // RefreshMenuLanguage has set the titles, and after a language change the old titles
            // will no longer match. When nothing matches, nothing is removed.
            ShellItem? flyoutItem = Items.Where(i => i.Title == title).FirstOrDefault();
            if (flyoutItem is not null)
            {
                Items.Remove(flyoutItem);
            }
        }
        catch (Exception e)
        {
            App.HandleException(e, "Exception in RemoveMenuItems(string title) removing the menu items.");
        }
    }

    private void AddCustomerOptionsMenu()
    {
        if (App.ProcessServerRequests)
        {
            MenuItem customerOptions = new() { Text = MagicValues.CustomerOptions };
            customerOptions.Clicked += SelectCustomer_Clicked;
            Items.Add(customerOptions);
        }
    }

    private void HandleCurrentTheme()
    {
        // Update the Theme Option
        UpdateCurrentTheme(false);
    }

    private void HandleDefaultLanguage()
    {
        // Get the current culture, by default the operating system ('s) language will be chosen
        Task<string> t1 = new(() =>
        {
            // Update the Language
            string returnValue = SecureSettings.GetDefaultLanguage().Result;
            _ = UpdateLanguageAsync(false, returnValue);

            // Update the menu to either show "Change To English" or "Cambiar Al Español"
            ToggleLanguage.Text = LanguageForCulture;
            return returnValue;
        });

        // RunSynchronously executes the task body inline, so the constructor does not return
        // before the language has been read.
        t1.RunSynchronously();  // Execute inline
    }

    private static void RegisterRoutes()
    {
        // Top-Level Routes
        Routing.RegisterRoute("TagsPage/TagsNoDataPage", typeof(TagsNoDataPage));
        Routing.RegisterRoute("TagsPage/TagsNoDataPage/RefreshPage", typeof(RefreshPage));
        Routing.RegisterRoute("TagsPage/TagsNoDataPage/LoginPage", typeof(LoginPage));
        Routing.RegisterRoute("LicensesPage", typeof(LicensesPage));

        // Pages allowing return to parent page
        // NOTE: Use this guide to properly set the path priority
        //       https://learn.microsoft.com/en-us/dotnet/maui/fundamentals/shell/navigation?view=net-maui-7.0#route-priority
        Routing.RegisterRoute("TagsPage/HunterTaggingQuestionnaire", typeof(HunterTaggingQuestionnaire));
        Routing.RegisterRoute("TagsPage/HunterTaggingQuestionnaire/HunterTaggingQuestionnaireReview", typeof(HunterTaggingQuestionnaireReview));
        Routing.RegisterRoute("TagsPage/TransportationForm", typeof(TransportationForm));
        Routing.RegisterRoute("TagsPage/TransportationForm/TransportationFormReview", typeof(TransportationFormReview));

        // Informational
        Routing.RegisterRoute("TaggingInstructionsPage", typeof(TaggingInstructionsPage));
        Routing.RegisterRoute("TransportationInstructionsPage", typeof(TransportationInstructionsPage));
        Routing.RegisterRoute("HelpPage", typeof(HelpPage));

        // Top-level routes to the refresh and login pages
        Routing.RegisterRoute("RefreshPage", typeof(RefreshPage));
        Routing.RegisterRoute("LoginPage", typeof(LoginPage));
    }

    private void UpdateCurrentTheme(bool toggle, bool closeFlyout = false)
    {
        try
        {
            if (toggle)
            {
                // Also update the AppOptions so the user can remember it the next time
                Application.Current!.UserAppTheme = Application.Current.RequestedTheme == OSAppTheme.Dark ? OSAppTheme.Light : OSAppTheme.Dark;

                // Track the change if toggling the theme specifically
                AppCenterService.Current.ChangedDarkLightMode(Application.Current.UserAppTheme.ToString());
            }

            // Update the AppShell theme
            ToggleLightDark.Text = Application.Current!.RequestedTheme == OSAppTheme.Light ? AppResources.ToggleDarkMenu : AppResources.ToggleLightMenu;
            ToggleLightDark.IconImageSource = Application.Current.RequestedTheme == OSAppTheme.Light ? DefinedFonts.ToggleOff : DefinedFonts.ToggleOn;

            if (closeFlyout)
            {
                if (Shell.Current is not null)
                {
                    Shell.Current.FlyoutIsPresented = false;
                }

                // Reload the customer
                SoftReloadCustomer();
            }
        }
        catch (Exception e)
        {
            string json = GeneralHelper.NewtonsoftJsonStringify(e);
            string information = $"Failed updating UserAppTheme, CloseFlyout: {closeFlyout}. Exception: {json}";

            App.HandleException(e, information);
            // The alert task is not awaited, because this method is synchronous.
            App.ShowAlert(AppResources.ChangeThemeFailureTitle, AppResources.ChangeThemeFailureMessage);
        }
    }

    private void ToggleLightDark_Clicked(object sender, EventArgs e)
    {
        UpdateCurrentTheme(true, true);
    }

    private void AppInfoItem_Clicked(object sender, EventArgs e)
    {
        AppCenterService.Current.ShowSettings();
        AppInfo.ShowSettingsUI();
    }

    private void DiagnosticsItem_Clicked(object sender, EventArgs e)
    {
        // Diagnostics Page
        string[] buttons = new string[]
        {
            "Email Database/Log File",
        };
        Shell.Current.FlyoutIsPresented = false;

        Device.BeginInvokeOnMainThread(async () =>
        {
            string action = await DisplayActionSheet(AppResources.SendDiagnosticsEmail, AppResources.Cancel, null, buttons);
            switch (action)
            {
                case "Email Database/Log File":
                    await SendElectronicCommunicationHelper.SendDatabaseEmailAsync(this, "Diagnostics Menu");
                    break;

                // This case is unreachable from this sheet because "Test Exception" is not among
                // the buttons.
                case "Test Exception":
                    App.HandleException(new DivideByZeroException(), "Test Exception Handling");
                    break;
            }
        });
    }

    private async void PurchaseLicenseItem_Clicked(object sender, EventArgs e)
    {
        await LaunchWebPage(Startup.AppOptions.LicensePurchasePage);
    }

    private async void HomePageItem_Clicked(object sender, EventArgs e)
    {
        await LaunchWebPage(Startup.AppOptions.GARLEREXHomePage);
    }

    private async void TransferTagPageItem_Clicked(object sender, EventArgs e)
    {
        await LaunchWebPage(Startup.AppOptions.TransferTagPage);
    }

    private async void ThresholdClosuresPageItem_Clicked(object sender, EventArgs e)
    {
        await LaunchWebPage(Startup.AppOptions.ThresholdClosuresPage);
    }

    private async void ToggleLanguage_Clicked(object sender, EventArgs e)
    {
        // Update the language
        await UpdateLanguageAsync(true, "en-US", true);
    }

    private void SelectCustomer_Clicked(object sender, EventArgs e)
    {
        Shell.Current.FlyoutIsPresented = false;

        try
        {
            CustomerOptionsMenu();
        }
        finally
        {
            // Always make sure we are set to get data from the api
            App.ProcessServerRequests = true;
        }
    }

    private async Task ShowAbout()
    {
        AppCenterService.Current.ShowAbout();
        await App.ShowAlert(AppResources.AboutTitle ?? "", VersionTrackerHelper.AppInformation() ?? "");
    }

    private async Task EnterCustomerId()
    {
        // Before anything, close the flyout
        Shell.Current.FlyoutIsPresented = false;

        // Default to whatever the current one is in the API
        int currentCustomerId = App.CurrentCustomerId;
        string? customerId = await DisplayPromptAsync("Customer Id", "Enter CustomerId To Test", "OK", "Cancel", null, -1, Keyboard.Numeric, (currentCustomerId > 0 ? currentCustomerId.ToString() : string.Empty));
        if (!string.IsNullOrEmpty(customerId))
        {
            // int.TryParse rejects values that do not fit in an int, such as too many digits, and
            // also non-numeric text.
            if (int.TryParse(customerId, out int _))
            {
                // First reset the current page just in case it is the MainPage (TagsPage in this instance)
                ResetCurrentPage();

                // NOTE: It is critical this method waits for the previous page to be reset, even though we are on the same thread (UI thread)
                //       the ClearCustomer() method creates a background task when on the UI thread.
                await SecureSettings.SetCustomerId(customerId);
                // The parse on this line cannot fail, since it was checked above.
                _ = int.TryParse(customerId, out int currentId);

                // Resets the customer, clears previous data
                await App.CustomerApi.RecreateDataStore(currentId);

                // Clear the current page data as well
                await ClearPageData((Application.Current.MainPage as Shell)?.CurrentPage, App.IsValidCustomerId);
            }
            else
            {
                await App.ShowAlert("Customer Id Invalid", "The Customer Id: [" + customerId + "] entered is either too long or not a valid number. Check the Customer Id and remove any extract digits.");

                // Try again
                await EnterCustomerId();
            }
        }
    }

    #endregion

    #region Private Methods

    // Used for Enter Customer Id Select Customer debug feature
    private static void ResetCurrentPage()
    {
        Page? currentPage = (Application.Current.MainPage as Shell)?.CurrentPage;
        if (currentPage is TagsPage)
        {
            currentPage = null;
            TagsPage? newTagsPage = new();
        }
        if (currentPage is LicensesPage)
        {
            currentPage = null;
            LicensesPage? newLicensesPage = new();
        }
    }

    /// <summary>
    /// This method resets stored identity, the API token, the fake date and the data store, then
    /// clears the visible page. The createCustomer flag forces CreateDataStore, and when it is
    /// false RecreateDataStore is used only if the database file already exists.
    /// </summary>
    private static async Task SetupCustomer(bool createCustomer, bool refresh, bool clearLoggedInSuccessfully = true, string refreshMessage = "", int databaseCustomerId = 0)
    {
        try
        {
            // Disable the get server data during this process, the stop/start for start runs as pertains to this customer will be kept up to date
            App.ProcessServerRequests = false;

            // Reset the customer and do a full initialize all over again
            SecureSettings.RemoveCustomerId();

            // Ensures Customer App is in 'logged in' mode, otherwise in 'demo' mode
            await SecureSettings.RemoveAPIJWT();

            // Reset the fake date
            SecureSettings.RemoveCurrentDate();

            // Retrieve the database filepath so the app can see if it exists
            bool fileExists = File.Exists(StorageHelper.GetLocalDatabaseFilename(databaseCustomerId));

            // A missing database file always takes the create path, whatever createCustomer says.
            if (createCustomer || !fileExists)
            {
                await App.CustomerApi.CreateDataStore(databaseCustomerId);
            }
            else
            {
                // Try loading if it exists first, the create is an error prone route
                await App.CustomerApi.RecreateDataStore(databaseCustomerId);
            }

            // Now clear the current pages data, doing this after the customer api is initialized will cause everything to load in at once
            // Clear the customer from the page, typically TagsPage or LicensesPage
            await ClearPageData((Application.Current.MainPage as Shell)?.CurrentPage, false);

            // Remove any saved filter preferences (refreshing will show all)
            App.LicenseResetRequired = true;

            // Allow the caller to preserve the loggedInSuccessfully property state, or reset it
            if (clearLoggedInSuccessfully)
            {
                App.LoggedInSuccessfully = false;
            }

            // Typically always preform unless this method is called one after the other it is unnecessary twice
            if (refresh)
            {
                // New approach to refresh the page, this will trigger the page to switch to an error page and then back
                await App.ForceRefresh(refreshMessage);
            }
        }
        finally
        {
            // And re-enable the getting of data from the service when it returns
            App.ProcessServerRequests = true;
        }
    }

    private static void SoftClearPageData(Page? currentPage)
    {
        if (currentPage is not null)
        {
            if (currentPage is TagsPage tagsPage)
            {
                tagsPage.ResetCustomer();
            }

            if (currentPage is LicensesPage licensesPage)
            {
                licensesPage.ResetCustomer();
            }
        }
    }

    private void ReloadCustomerData()
    {
        // Reload the current customer data, but don't clear anything just reload it. Useful when changing the light/dark mode
        MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "LoadDataFromDatabase");
    }

    private static void SoftReloadCustomer()
    {
        // Load the current customer and check to see if the ViewModel has been initialized
        int customerId = App.CurrentCustomerId;
        // The soft reload clears only the page's customer and reloads from the local database,
        // with no server request.
        if (Application.Current.MainPage is not null &&
            customerId > 0)
        {
            // Reload the page without any reloading from the server
            SoftClearPageData((Application.Current.MainPage as Shell)?.CurrentPage);

            // Update the TagApi
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "LoadDataFromDatabase");
        }
    }

    private async void AboutApp_Clicked(object sender, EventArgs e)
    {
        await ShowAbout();
    }

    private async void TagsPageMenuItem_Clicked(object sender, EventArgs e)
    {
        Shell.Current.FlyoutIsPresented = false;
        // The absolute route resets the navigation stack to TagsPage and asks it to reload.
        await App.GoToAsync("//TagsPage?Action=ReloadData", false);
    }

    private async void LoginMenuItem_Clicked(object sender, EventArgs e)
    {
        App.AppLogger.LogDebug<AppShell>($"App.LoggedInSuccessfully: {App.LoggedInSuccessfully}");

        Shell.Current.FlyoutIsPresented = false;
        await App.GoToAsync("LoginPage", false);
    }

    private async void DisconnectPortalAccount_Clicked(object sender, EventArgs e)
    {
        Shell.Current.FlyoutIsPresented = false;

        // NOTE: This requires the Keyboard from the Xamarin.Forms Namespace (not from Xamarin.Essentials)
        string? confirmation = await DisplayPromptAsync(AppResources.DisconnectPortalAccountTitle, AppResources.DisconnectPortalAccountMessage.Replace("{NEWLINE}", Environment.NewLine), AppResources.OK, AppResources.Cancel, AppResources.DisconnectPortalAccountConfirm, AppResources.DisconnectPortalAccountDisconnect.Length, Keyboard.Text, string.Empty);
        // The prompt's max length is the length of the expected confirmation word, so the hunter
        // can never type more characters than the word itself.
        if (!string.IsNullOrEmpty(confirmation) && confirmation.ToLowerInvariant().CompareTo(AppResources.DisconnectPortalAccountDisconnect.ToLowerInvariant()) == 0)
        {
            // Clear all Data and indicate to App not to attempt to auto login from entry page after restart it is no longer valid
            await ClearCustomer(true, true, AppResources.DisconnectPortalAccountRefresh);

            // Track the event in AppCenter
            AppCenterService.Current.DisconnectPortalAccount(App.CurrentCustomerId);
        }
        else if (!string.IsNullOrEmpty(confirmation))
        {
            // Notify the customer they mistyped it, and nothing happens
            await App.ShowAlert(AppResources.DisconnectPortalAccountMismatch, string.Format(AppResources.DisconnectPortalAccountMismatchAnswer, confirmation, AppResources.DisconnectPortalAccountDisconnect));
        }
    }

    #endregion
}
