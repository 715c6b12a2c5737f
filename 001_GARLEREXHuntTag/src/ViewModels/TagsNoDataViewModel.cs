/*
 * Shows onboarding text when the customer has no tags, choosing the message and the login button
 * from the account connection and login state. When the app already has a valid customer id, the
 * constructor goes straight to the tags page.
 */
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.ViewModels;

public class TagsNoDataViewModel : CustomerBaseViewModel
{
    #region Private Variables

    string _onboardingTextSection1;

    bool _isPortalAccountConnected;
    bool _showLoginButton;
    #endregion Private Variables

    #region C'tor
    /// <summary>
    /// The UI is set up before navigating, so the page has content even if the redirect does not
    /// happen.
    /// </summary>
    public TagsNoDataViewModel()
    {
        UpdateConnectedToCustomerAccount(App.IsValidCustomerId);
        App.AppLogger.LogDebug("UpdateConnectedToCustomerAccount");

        if (App.IsValidCustomerId)
        {
            // The navigation task is discarded, so it is not awaited and its errors are not
            // observed here.
            _ = App.GoToAsync("//TagsPage", false);
        }
    }
    #endregion C'tor

    #region Public Methods and Functions
    /// <summary>
    /// 1d. Setup the No Tags UI based on the Customer Connection/Authentication
    /// </summary>
    public void UpdateConnectedToCustomerAccount(bool connected)
    {
        // The connected flag drives the onboarding text and IsPortalAccountConnected, while the
        // login button follows App.LoggedInSuccessfully on its own.
        ConnectedToCustomerAccount = connected;
        App.AppLogger.LogDebug($"{"UpdateConnectedToCustomerAccount"}: Customer Account Connected: {connected}");

        OnboardingTextSection1 = ConnectedToCustomerAccount ? AppResources.OnboardingTagsSection1LoggedInText : AppResources.OnboardingTagsSection1NotLoggedInText;

        IsPortalAccountConnected = ConnectedToCustomerAccount;
        ShowLoginButton = !App.LoggedInSuccessfully;
    }

    public string OnboardingTextSection1
    {
        get => _onboardingTextSection1;
        set => SetProperty(ref _onboardingTextSection1, value);
    }

    #endregion Public Methods and Functions

    #region Properties

    public bool IsPortalAccountConnected { get => _isPortalAccountConnected; set => SetProperty(ref _isPortalAccountConnected, value); }
    public bool ShowLoginButton { get => _showLoginButton; set => SetProperty(ref _showLoginButton, value); }
    #endregion Properties
}
