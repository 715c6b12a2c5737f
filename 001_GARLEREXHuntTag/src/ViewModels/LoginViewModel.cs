/*
 * Drives the login screen. It holds the entered credentials, an optional override customer id and
 * MFA code, and the visibility flags that the page binds to. InitializeForm must run first,
 * because it creates the authentication state that the button flags and InitiateLogin read.
 * InitiateLogin checks the override id and starts PerformLogin. PerformLogin signs in through
 * App.LoginManager and exchanges the resulting access token with the customer API. On success it
 * stores the customer id, the token and the token source in SecureSettings, and the
 * "LoggingInMessage" message tells listeners when an attempt is under way.
 */
using AutoMapper;
using GARLEREX.Library;
using GARLEREX.Library.Helpers;
using GARLEREX.Shared.HuntTagApp.RequestResponse;
using Microsoft.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Xamarin.Forms;
using GARLEREX.HuntTag.Apis;
using static GARLEREX.HuntTag.ViewModels.CustomerViewModel;
using GARLEREX.HuntTag.Exceptions;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.Helpers;
using Xamarin.Essentials;
using SQLite;
using GARLEREX.HuntTag.Settings;
using System;

namespace GARLEREX.HuntTag.ViewModels
{
    public class LoginViewModel : CustomerBaseViewModel
    {
        /// <summary>
        /// True only while PerformLogin runs; most of the Get* flag methods read it.
        /// </summary>
        private bool _loggingIn;
        /// <summary>
        /// Result of the last sign-in step. Each LoginAsync call replaces it and InitializeForm
        /// resets it; it stays null until InitializeForm runs.
        /// </summary>
        private AuthenticationResponseViewModel _authenticationResponseViewModel;
        #region User Interface Properties

        private bool _loginFailed;
        private bool _showLoginButton;
        private bool _showCloseButton;
        private bool _showPortalAccountButton;
        private bool _showCancelButton;
        private bool _showLoginMessage;
        private bool _isLoggingInInactive;
        private bool _isUserInterfaceActive;
        private bool _allowCustomerIdBypass;

        private Color _messageColor;
        private string _username;
        private string _password;
        private string _overrideCustomerId;
        private string _mfaCode;
        private bool _promptForMFACode;
        private string _loginMessage;

        #region Properties

        public bool LoginFailed
        {
            get => _loginFailed;
            set => SetProperty(ref _loginFailed, value);
        }

        public bool ShowLoginButton
        {
            get => _showLoginButton;
            set => SetProperty(ref _showLoginButton, value);
        }

        public bool ShowCloseButton
        {
            get => _showCloseButton;
            set => SetProperty(ref _showCloseButton, value);
        }

        public bool ShowPortalAccountButton
        {
            get => _showPortalAccountButton;
            set => SetProperty(ref _showPortalAccountButton, value);
        }

        public bool ShowCancelButton
        {
            get => _showCancelButton;
            set => SetProperty(ref _showCancelButton, value);
        }

        public bool ShowLoginMessage
        {
            get => _showLoginMessage;
            set => SetProperty(ref _showLoginMessage, value);
        }

        public bool IsLoggingInInactive
        {
            get => _isLoggingInInactive;
            set => SetProperty(ref _isLoggingInInactive, value);
        }

        public bool IsUserInterfaceActive
        {
            get => _isUserInterfaceActive;
            set => SetProperty(ref _isUserInterfaceActive, value);
        }

        /// <summary>
        /// When true, InitiateLogin requires OverrideCustomerId to be empty or a whole number
        /// before it starts a login.
        /// </summary>
        public bool AllowCustomerIdBypass
        {
            get => _allowCustomerIdBypass;
            set => SetProperty(ref _allowCustomerIdBypass, value);
        }

        public Color MessageColor
        {
            get => _messageColor;
            set => SetProperty(ref _messageColor, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string OverrideCustomerId
        {
            get => _overrideCustomerId;
            set => SetProperty(ref _overrideCustomerId, value);
        }

        public string MFACode
        {
            get => _mfaCode;
            set => SetProperty(ref _mfaCode, value);
        }

        /// <summary>
        /// Set when the sign-in step asks for an MFA code. While it is true, InitiateLogin copies
        /// MFACode into the authentication state before retrying.
        /// </summary>
        public bool PromptForMFACode
        {
            get => _promptForMFACode;
            set => SetProperty(ref _promptForMFACode, value);
        }

        public string LoginMessage
        {
            get => _loginMessage;
            set => SetProperty(ref _loginMessage, value);
        }

        #endregion

        #endregion

        /// <summary>
        /// Prefills the credential fields from Startup.AppOptions.
        /// </summary>
        public LoginViewModel()
        {
            Username = Startup.AppOptions.DemoUser;
            Password = Startup.AppOptions.DemoPassword;
        }

        /// <summary>
        /// Resets the form for a new attempt. It clears the override id, MFA code and message,
        /// restores a default authentication state, zeroes the shared error count and locks API
        /// syncing. The default state must exist before ResetUIControls runs, because
        /// GetShowCloseButton reads it.
        /// </summary>
        public void InitializeForm()
        {
            // Tells listeners that no login is under way as the form opens.
            MessagingCenter.Send(App.CustomerApi, "LoggingInMessage", false);

            OverrideCustomerId = string.Empty;
            MFACode = string.Empty;
            _authenticationResponseViewModel = AuthenticationResponseViewModel.GetDefault();
            AuthenticationResponseViewModel.ContinuousErrorCount = 0;
            PromptForMFACode = false;
            AllowCustomerIdBypass = Startup.AppOptions.AllowCustomerIdBypass;
            NetworkAvailable = App.ConnectivityTest.IsConnected;
            OverrideCustomerId = string.Empty;

            UpdateLoginMessage(string.Empty);

            ResetUIControls();
            App.LockAPISyncing();
        }

        /// <summary>
        /// ShowCloseButton is assigned before ShowCancelButton because GetShowCancelButton reads
        /// it; swapping them would base the cancel button on the previous close value.
        /// </summary>
        private void ResetUIControls()
        {
            ShowCloseButton = GetShowCloseButton();
            ShowCancelButton = GetShowCancelButton();
            ShowPortalAccountButton = GetShowPortalAccountButton();
            ShowLoginButton = GetShowLoginButton();
            ShowLoginMessage = GetShowLoginMessage();
            IsLoggingInInactive = GetIsLoggingInInactive();
            IsUserInterfaceActive = GetIsUserInterfaceActive();
        }

        private bool GetShowPortalAccountButton() => !_loggingIn && App.ConnectivityTest.IsConnected;

        /// <summary>
        /// A non-empty message also signals that logging in has stopped; an empty one only hides
        /// the message.
        /// </summary>
        public void UpdateLoginMessage(string message)
        {
            LoginMessage = message;
            ShowLoginMessage = GetShowLoginMessage();

            if (!string.IsNullOrEmpty(message))
            {
                MessagingCenter.Send(App.CustomerApi, "LoggingInMessage", false);
            }
        }

        /// <summary>
        /// When bypass is off, the override check is skipped. With bypass on, an override of "" or
        /// "42" passes, while "4a" fails and shows an error without starting a login.
        /// </summary>
        public void InitiateLogin()
        {
            if (AllowCustomerIdBypass == false || VerifyOverrideCustomerId() == true)
            {
                ShowLoginMessage = GetShowLoginMessage();

                if (PromptForMFACode)
                {
                    _authenticationResponseViewModel.MFACode = MFACode;
                }

                // Signals that a login has started; UpdateLoginMessage ends the signal when a
                // message is shown.
                MessagingCenter.Send(App.CustomerApi, "LoggingInMessage", true);

                PerformLogin(_authenticationResponseViewModel);
            }
            else
            {
                MessageColor = (Color) Application.Current.Resources["ErrorMessageColor"];
                UpdateLoginMessage("Invalid Override CustomerId");
                MessagingCenter.Send(App.CustomerApi, "LoggingInMessage", false);
            }
        }

        /// <summary>
        /// Keeps Initialize off the main thread. When called on it, the work is moved to a pool
        /// thread through Task.Run, which also waits for the inner task; elsewhere it is awaited
        /// directly.
        /// </summary>
        public async Task RunInitialization(Claim customerIdClaim, string customerAccessToken, string authenticationSource)
        {
            if (MainThread.IsMainThread)
            {
                await Task.Run(() =>
                {
                    return Initialize(customerIdClaim, customerAccessToken, authenticationSource);
                });
            }
            else
            {
                await Initialize(customerIdClaim, customerAccessToken, authenticationSource);
            }
        }

        #region Preset Methods

        private bool GetShowLoginMessage() => !string.IsNullOrEmpty(LoginMessage);

        /// <summary>
        /// Cancel shows only when no login is running and the close button is hidden.
        /// </summary>
        private bool GetShowCancelButton() => !_loggingIn && !ShowCloseButton;

        /// <summary>
        /// Close shows once the last sign-in step reported that the user is authenticated.
        /// </summary>
        private bool GetShowCloseButton() => _authenticationResponseViewModel.IsAuthenticated;

        private bool GetShowLoginButton() => NetworkAvailable && !_loggingIn;

        /// <summary>
        /// The exact opposite of GetIsUserInterfaceActive. With no login running and a username
        /// other than DemoCustomerUsername, this is true and the other is false; a running login or
        /// that username flips both.
        /// </summary>
        private bool GetIsLoggingInInactive() => !_loggingIn && Username != Startup.AppOptions.DemoCustomerUsername;

        private bool GetIsUserInterfaceActive() => _loggingIn || Username == Startup.AppOptions.DemoCustomerUsername;

        #endregion

        /// <summary>
        /// Declared async void, so failures are handled here. A HuntTagLoginException shows its
        /// message only when ShowMessageToUser is set; any other exception goes to
        /// CustomerLoginException and sets no new message text. A completed sign-in call has three
        /// outcomes: authenticated, MFA required, or failed.
        /// </summary>
        private async void PerformLogin(AuthenticationResponseViewModel authenticationResponseViewModel)
        {
            try
            {
                // Clears earlier results and shows the busy state before the network calls start.
                _loggingIn = true;
                App.ProcessServerRequests = true;
                App.LoggedInSuccessfully = false;
                ResetUIControls();
                UpdateLoginMessage(string.Empty);
                LoginFailed = false;
                CustomerData = null;
                ConnectedToCustomerAccount = false;

                var customerAuthenticationResponse = new CustomerAuthenticationResponse();

                // The network call is moved off the main thread when started from it; the result
                // is awaited either way.
                if (MainThread.IsMainThread)
                {
                    _authenticationResponseViewModel = await Task.Run(async () =>
                    {
                        return await App.LoginManager.LoginAsync(_username, _password, authenticationResponseViewModel);
                    }); ;
                }
                else
                {
                    _authenticationResponseViewModel = await App.LoginManager.LoginAsync(_username, _password, authenticationResponseViewModel);
                }

                if (_authenticationResponseViewModel.IsAuthenticated)
                {
                    App.AppLogger.LogDebug<LoginViewModel>($"THE USERNAME: [{_username}] WAS SUCCESSFULLY AUTHENTICATED BY COGNITO");

                    // The access token from the sign-in step is exchanged with the customer API
                    // for a customer token and its claims.
                    CognitoAuthenticationRequest authenticationRequest = CreateCognitoAuthenticationRequest(_authenticationResponseViewModel.AccessToken);

                    App.AppLogger.LogDebug<LoginViewModel>($"THE USERNAME: [{_username}] API AUTHENTICATION PROCESSED SUCCESSFULLY. THE AUTHENTICATION MAY HAVE FAILED.");

                    if (MainThread.IsMainThread)
                    {
                        customerAuthenticationResponse = await Task.Run(async () =>
                        {
                            return await App.CustomerApi.AuthenticateCustomer(authenticationRequest);
                        });
                    }
                    else
                    {
                        customerAuthenticationResponse = await App.CustomerApi.AuthenticateCustomer(authenticationRequest);
                    }

                    await HandleCognitoAuthenticationResponse(customerAuthenticationResponse);
                }
                else if (_authenticationResponseViewModel.PromptForMFACode)
                {
                    // MFA is required: the attempt counts as failed, the prompt is shown in the
                    // warning colour, and the next InitiateLogin sends the typed code.
                    App.AppLogger.LogDebug<LoginViewModel>($"THE USERNAME: [{_username}] REQUIRES AN MFA CODE FOR COGNITO");
                    LoginFailed = true;

                    PromptForMFACode = _authenticationResponseViewModel.PromptForMFACode;
                    MFACode = string.Empty;

                    MessageColor = (Color) Application.Current.Resources["WarningColorDark"];
                    UpdateLoginMessage(_authenticationResponseViewModel.Message);
                }
                else
                {
                    // Any other result clears the MFA state and shows the returned message as an
                    // error.
                    App.AppLogger.LogInformation<LoginViewModel>($"THE USERNAME: [{_username}] AUTHENTICATION FAILED FOR AN UNHANDLED REASON");
                    LoginFailed = true;
                    PromptForMFACode = false;
                    MFACode = string.Empty;

                    MessageColor = (Color) Application.Current.Resources["ErrorMessageColor"];
                    UpdateLoginMessage(_authenticationResponseViewModel.Message);
                }

                App.AppLogger.LogDebug<LoginViewModel>($"Completed Login");
            }
            catch (HuntTagLoginException huntTagLoginException)
            {
                App.AppLogger.LogWarning<LoginViewModel>(huntTagLoginException, "Login Exception. Exception Was Handled.");
                LoginFailed = true;
                PromptForMFACode = false;
                MFACode = string.Empty;

                if (huntTagLoginException.ShowMessageToUser == true)
                {
                    MessageColor = (Color) Application.Current.Resources["ErrorMessageColor"];
                    UpdateLoginMessage(huntTagLoginException.Message);
                }
            }
            catch (Exception exception)
            {
                AppCenterService.Current.CustomerLoginException(exception);
                LoginFailed = true;
                PromptForMFACode = false;
                MFACode = string.Empty;
                MessageColor = (Color) Application.Current.Resources["ErrorMessageColor"];
            }
            finally
            {
                // Restores the idle flags whether the login succeeded, failed or threw. Close is
                // again set before Cancel, for the same reason as in ResetUIControls.
                _loggingIn = false;
                ShowPortalAccountButton = GetShowPortalAccountButton();
                ShowLoginButton = GetShowLoginButton();
                IsLoggingInInactive = GetIsLoggingInInactive();
                IsUserInterfaceActive = GetIsUserInterfaceActive();
                ShowCloseButton = GetShowCloseButton();
                ShowCancelButton = GetShowCancelButton();
                App.ProcessServerRequests = true;
            }
        }

        /// <summary>
        /// A null response is logged and then handled like a failed one, using a new empty
        /// response. On success, the customer id claim is read from the customer token and the
        /// source defaults to "NOT SET" when missing. Initialize then stores the session before the
        /// success message and UI flags are set.
        /// </summary>
        private async Task HandleCognitoAuthenticationResponse(CustomerAuthenticationResponse customerAuthenticationResponse)
        {
            if (customerAuthenticationResponse == null)
            {
                App.AppLogger.LogWarning<LoginViewModel>($"USERNAME: [{_username}] - customerAuthenticationResponse IS NULL. THIS MAY HAPPEN WHEN THE API AND/OR LAMBDA FUNCTION ARE MISCONFIGURED.");
            }

            if (customerAuthenticationResponse != null && customerAuthenticationResponse.IsAuthenticated)
            {
                App.AppLogger.LogInformation<LoginViewModel>($"THE CustomerId: [{customerAuthenticationResponse.CustomerId}] WAS SUCCESSFULLY AUTHENTICATED");
                AppCenterService.Current.CustomerLoginAuthenticated(customerAuthenticationResponse.CustomerId);

                var claimsPrinciple = ExtractClaimsPrincipal(customerAuthenticationResponse);
                Claim customerIdClaim = claimsPrinciple.Claims.FirstOrDefault(c => c.Type == "http://garlerex.com/2021/12/hunttag/claims/id");

                var authenticationSource = string.IsNullOrEmpty(customerAuthenticationResponse.AuthenticationSource) 
                    ? "NOT SET" 
                    : customerAuthenticationResponse.AuthenticationSource;

                customerAuthenticationResponse.AuthenticationSource = authenticationSource;

                // The source has just been given a non-empty value, so this check turns on the id
                // claim and the customer access token.
                if (AreCustomerClaimAndTokenValid(customerIdClaim, customerAuthenticationResponse))
                {
                    App.LoggedInSuccessfully = true;

                    await RunInitialization(customerIdClaim, customerAuthenticationResponse.CustomerAccessToken, authenticationSource);

                    // Copies App.IsValidCustomerId as it stands after initialization.
                    ConnectedToCustomerAccount = App.IsValidCustomerId;

                    SetSuccessMessage();
                    ResetUIControls();
                    FocusedTestingUpdates();
                }
                else
                {
                    await SetDefaultFailureMessage(customerAuthenticationResponse, "Authentication Failed Due To Cognito Response");
                }
            }
            else
            {
                await SetDefaultFailureMessage(customerAuthenticationResponse == null ? new CustomerAuthenticationResponse() : customerAuthenticationResponse);
            }
        }

        private void FocusedTestingUpdates()
        {
        }

        /// <summary>
        /// A claim value that is not a whole number leaves customerId at 0 for InitializeCustomer,
        /// while the raw claim text is still stored as the customer id. The API token and its
        /// source are stored after the customer is initialized.
        /// </summary>
        private async Task Initialize(Claim customerIdClaim, string customerAccessToken, string authenticationSource)
        {
            int.TryParse(customerIdClaim.Value, out int customerId);
            await AppShell.InitializeCustomer(false, false, string.Empty, customerId);
            await SecureSettings.SetCustomerId(customerIdClaim.Value);
            await SecureSettings.SetAPIJWT(customerAccessToken);
            await SecureSettings.SetTokenSource(authenticationSource);
        }

        private bool AreCustomerClaimAndTokenValid(Claim customerIdClaim, CustomerAuthenticationResponse customerAuthenticationResponse)
        {
            return customerIdClaim != null && customerIdClaim.Value != null && !string.IsNullOrEmpty(customerAuthenticationResponse.CustomerAccessToken) 
                && !string.IsNullOrEmpty(customerAuthenticationResponse.AuthenticationSource);
        }

        /// <summary>
        /// Removes the stored API token and shows a failure message in the error colour. When the
        /// reason code equals LoginFailedReasonCodes.AuthenticationFailed, the generic text is
        /// replaced by one naming the username. A non-empty message is appended after the separator
        /// from GeneralHelper.FormatWithNewLineTabs(2).
        /// </summary>
        private async Task SetDefaultFailureMessage(CustomerAuthenticationResponse customerAuthenticationResponse, string message = "")
        {
            string defaultFailureMessage = AppResources.LoginFailureMessage;

            App.AppLogger.LogWarning<LoginViewModel>($"USERNAME: [{_username}] - AUTHENTICATION FAILED");
            AppCenterService.Current.CustomerLoginFailed(_username);
            LoginFailed = true;

            await SecureSettings.RemoveAPIJWT();

            MessageColor = StyleHelper.ApplyColorFromResources("ErrorMessageColor");

            if (customerAuthenticationResponse.AuthenticationFailedReasonCode == (int)LoginFailedReasonCodes.AuthenticationFailed)
            {
                defaultFailureMessage = string.Format(AppResources.LoginDependentFailureMessage, _username);
            }

            defaultFailureMessage += string.IsNullOrEmpty(message) ? string.Empty : GeneralHelper.FormatWithNewLineTabs(2) + message;

            UpdateLoginMessage(defaultFailureMessage ?? "");
        }

        private void SetSuccessMessage()
        {
            MessageColor = StyleHelper.ApplyColorFromResources("SuccessTextColorLight");
            UpdateLoginMessage(AppResources.LoginSucessMessage);
        }

        /// <summary>
        /// Reads the claims from the customer access token, using the key and issuer in
        /// Startup.TokenAuthenticationOptions.
        /// </summary>
        private static ClaimsPrincipal ExtractClaimsPrincipal(CustomerAuthenticationResponse customerAuthenticationResponse)
        {
            return TokenHelper.GetClaimsPrincipalFromToken(customerAuthenticationResponse.CustomerAccessToken, Startup.TokenAuthenticationOptions.JWTEncryptionKey, Startup.TokenAuthenticationOptions.ValidIssuer);
        }

        /// <summary>
        /// The override id is sent as typed, even when it is empty.
        /// </summary>
        private CognitoAuthenticationRequest CreateCognitoAuthenticationRequest(string jwt)
        {
            return new CognitoAuthenticationRequest
            {
                Username = _username,
                AppId = Startup.AppOptions.AppId,
                JWTToken = jwt,
                OverrideCustomerId = OverrideCustomerId,
                DeviceId = App.UniqueDeviceId
            };
        }

        /// <summary>
        /// True for an empty value or any text that int.TryParse accepts, such as "-7"; "7.5" or
        /// "abc" gives false.
        /// </summary>
        private bool VerifyOverrideCustomerId()
        {
            if (string.IsNullOrEmpty(OverrideCustomerId) || int.TryParse(OverrideCustomerId, out int _))
            {
                return true;
            }

            return false;
        }
    }
}
