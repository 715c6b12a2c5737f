/*
 * Signs a user in against an Amazon Cognito user pool and reports the outcome in an
 * AuthenticationResponseViewModel. LoginAsync routes each call. A first attempt runs the SRP
 * password flow. If Cognito answers with an SMS MFA challenge, the returned model holds the
 * session and sets PromptForMFACode, so the caller fills in MFACode and calls LoginAsync again
 * with that model to answer the challenge. Both paths share one lazily built Cognito client and
 * turn each caught exception into a localized message plus a log entry, while a static failure
 * counter escalates every third caught exception to a thrown HuntTagLoginException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Amazon;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using GARLEREX.HuntTag.Exceptions;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.Library.Code.Helpers;
using GARLEREX.Library.Code.Services;
using GARLEREX.Library.Helpers;
using GARLEREX.Shared;
using Microsoft.IdentityModel.Tokens;
using ChallengeNameType = Amazon.CognitoIdentityProvider.ChallengeNameType;
using CognitoUser = Amazon.Extensions.CognitoAuthentication.CognitoUser;
using CognitoUserPool = Amazon.Extensions.CognitoAuthentication.CognitoUserPool;
using InternalErrorException = Amazon.CognitoIdentityProvider.Model.InternalErrorException;
using InvalidPasswordException = Amazon.CognitoIdentityProvider.Model.InvalidPasswordException;
using InvalidSmsRoleAccessPolicyException = Amazon.CognitoIdentityProvider.Model.InvalidSmsRoleAccessPolicyException;
using InvalidSmsRoleTrustRelationshipException = Amazon.CognitoIdentityProvider.Model.InvalidSmsRoleTrustRelationshipException;
using InvalidUserPoolConfigurationException = Amazon.CognitoIdentityProvider.Model.InvalidUserPoolConfigurationException;
using MFAMethodNotFoundException = Amazon.CognitoIdentityProvider.Model.MFAMethodNotFoundException;
using NotAuthorizedException = Amazon.CognitoIdentityProvider.Model.NotAuthorizedException;
using ResourceNotFoundException = Amazon.CognitoIdentityProvider.Model.ResourceNotFoundException;
using SoftwareTokenMFANotFoundException = Amazon.CognitoIdentityProvider.Model.SoftwareTokenMFANotFoundException;
using TooManyRequestsException = Amazon.CognitoIdentityProvider.Model.TooManyRequestsException;
using UnexpectedLambdaException = Amazon.CognitoIdentityProvider.Model.UnexpectedLambdaException;
using UserLambdaValidationException = Amazon.CognitoIdentityProvider.Model.UserLambdaValidationException;
using UserNotConfirmedException = Amazon.CognitoIdentityProvider.Model.UserNotConfirmedException;
using UserNotFoundException = Amazon.CognitoIdentityProvider.Model.UserNotFoundException;

namespace GARLEREX.HuntTag.Services;

/// <summary>
/// Each instance keeps the Cognito client it creates, so reusing one LoginManager reuses one client
/// across attempts; the failure counter lives on the view model type instead and is shared by every
/// instance.
/// </summary>
public class LoginManager : ILoginManager
{
    /// <summary>
    /// Supplies userPoolId, appClientId and secret, read on every attempt; appClientId goes into
    /// both flows and secret into the SRP objects, while the MFA path gets its SECRET_HASH from the
    /// Cognito service instead.
    /// </summary>
    private CognitoOptions _cognitoOptions;
    private readonly ICognitoService _cognitoService;
    /// <summary>
    /// Created on first use by GetCognitoClient and kept for the instance's lifetime; it is read
    /// directly only after GetCognitoClient has run.
    /// </summary>
    private AmazonCognitoIdentityProviderClient _amazonCognitoIdentityProviderClient;
    /// <summary>
    /// Cleared at the start of each SRP attempt and set to the token Cognito returns on success;
    /// the MFA path neither reads nor writes it.
    /// </summary>
    string accessToken = "";

    public LoginManager(ICognitoService cognitoService, CognitoOptions cognitoOptions)
    {
        _cognitoService = cognitoService;
        _cognitoOptions = cognitoOptions;
    }

    #region AWSSDK - AWS_MFC

    /// <summary>
    /// The model's PromptForMFACode flag picks the flow. True means an earlier SRP call left an SMS
    /// challenge pending, so the code in MFACode is sent with the stored Session; false starts a
    /// fresh SRP login and ignores the passed model. Example: call 1 with PromptForMFACode false
    /// returns a model with Session set and PromptForMFACode true, and call 2 passes that model
    /// back with MFACode filled in.
    /// </summary>
    public async Task<AuthenticationResponseViewModel> LoginAsync(string username, string password, AuthenticationResponseViewModel authenticationResponseViewModel)
    {
        return authenticationResponseViewModel.PromptForMFACode
            ? await LoginWithMFACode(username, password, authenticationResponseViewModel)
            : await AuthenticateWithSrpAsync(username, password);
    }

    /// <summary>
    /// Answers a pending SMS_MFA challenge. Unlike the SRP path, it updates and returns the
    /// caller's own model on success and on every caught exception, so fields the handlers don't
    /// touch, such as Session, keep their values; only a non-OK status returns a fresh default
    /// model.
    /// </summary>
    private async Task<AuthenticationResponseViewModel> LoginWithMFACode(string username,
                                                                         string password,
                                                                         AuthenticationResponseViewModel authenticationResponseViewModel)
    {

        try
        {
            // Cognito expects the answer keyed by USERNAME and SMS_MFA_CODE, plus SECRET_HASH,
            // which it requires for app clients that have a secret; the Session ties this answer
            // to the challenge issued during the SRP call.
            var respondToChallengeRequest = new RespondToAuthChallengeRequest
            {
                ClientId = _cognitoOptions.appClientId,
                Session = authenticationResponseViewModel.Session,
                ChallengeName = ChallengeNameType.SMS_MFA,
                ChallengeResponses = new Dictionary<string, string>()
                {
                    {"USERNAME", username},
                    {"SMS_MFA_CODE", authenticationResponseViewModel.MFACode},
                    {"SECRET_HASH", _cognitoService.SecretHash(username)}
                }
            };

            // GetCognitoClient builds the client here if no SRP call has created it on this
            // instance yet.
            RespondToAuthChallengeResponse repondToAuthChallengeResponse = await this.GetCognitoClient()
                                                                                     .RespondToAuthChallengeAsync(
                                                                                         respondToChallengeRequest);
            // Cognito failures normally arrive as exceptions, so this guard covers a response that
            // comes back with another status; that case returns a fresh default model and drops
            // the caller's Session.
            if (repondToAuthChallengeResponse.HttpStatusCode == HttpStatusCode.OK)
            {
                // A correct code can still lead to a forced password change; the model then
                // reports not authenticated with the new-password message and turns MFA prompting
                // off.
                if (repondToAuthChallengeResponse.ChallengeName == ChallengeNameType.NEW_PASSWORD_REQUIRED)
                {
                    authenticationResponseViewModel.IsAuthenticated = false;
                    authenticationResponseViewModel.PromptForMFACode = false;
                    authenticationResponseViewModel.Message = AppResources.LoginNewPassword;
                }
                else if (repondToAuthChallengeResponse.AuthenticationResult != null)
                {
                    // Only the AccessToken is taken from the rebuilt model; IsAuthenticated,
                    // PromptForMFACode and Message are set on the caller's model directly, which
                    // keeps its Session.
                    var authResponse = ValidateAccessToken(repondToAuthChallengeResponse.AuthenticationResult.AccessToken,
                                                           repondToAuthChallengeResponse.Session);
                    authenticationResponseViewModel.IsAuthenticated = true;
                    authenticationResponseViewModel.AccessToken = authResponse.AccessToken;
                    authenticationResponseViewModel.PromptForMFACode = false;
                    authenticationResponseViewModel.Message = string.Empty;
                }
                else
                {
                    // An OK response with neither the new-password challenge nor tokens, such as
                    // some other challenge, ends the attempt: the code is cleared and the user is
                    // not prompted again.
                    authenticationResponseViewModel.IsAuthenticated = false;
                    authenticationResponseViewModel.PromptForMFACode = false;
                    authenticationResponseViewModel.MFACode = string.Empty;
                    authenticationResponseViewModel.Message = string.Empty;
                }

                return authenticationResponseViewModel;
            }

            return AuthenticationResponseViewModel.GetDefault();
        }
        catch (AliasExistsException awsException)
        {
            // Each handler first calls SetDefaultException, which clears the auth fields and may
            // throw on the third failure; the message and log lines run only if it returns. Log
            // levels follow the cause: user-input problems log as information, service or pool
            // configuration problems as errors or warnings.
            SetDefaultException(authenticationResponseViewModel, awsException);
            authenticationResponseViewModel.Message = AppResources.LoginPortalAccountError;
            App.AppLogger.LogWarning(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (CodeMismatchException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            // Set back to true after SetDefaultException cleared it, so a wrong code keeps the
            // user on the MFA prompt with the same Session and lets them retry.
            authenticationResponseViewModel.PromptForMFACode = true;
            authenticationResponseViewModel.Message = AppResources.LoginMFACodeMismatch;
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (ExpiredCodeException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            // An expired code ends the MFA step; the user has to start a new SRP login to get a
            // fresh challenge.
            authenticationResponseViewModel.PromptForMFACode = false;
            authenticationResponseViewModel.Message = AppResources.LoginMFACodeExpired;
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (InternalErrorException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            // Service-side faults get the generic message, which names the username or a
            // placeholder when it is null or empty.
            FormatGeneralError(username, authenticationResponseViewModel);
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (InvalidParameterException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            // Reported with the empty-credentials message, the same as an ArgumentNullException
            // below.
            authenticationResponseViewModel.Message = AppResources.LoginCredentialsEmpty;
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (ArgumentNullException argumentNullException)
        {
            SetDefaultException(authenticationResponseViewModel, argumentNullException);
            authenticationResponseViewModel.Message = AppResources.LoginCredentialsEmpty;
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, argumentNullException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (InvalidPasswordException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            // As with a code mismatch, PromptForMFACode is restored so the model stays on the MFA
            // step; the SMS access-policy handler below does the same.
            authenticationResponseViewModel.PromptForMFACode = true;
            authenticationResponseViewModel.Message = AppResources.LoginInvalidPassword;
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });

            return authenticationResponseViewModel;
        }
        catch (InvalidSmsRoleAccessPolicyException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            authenticationResponseViewModel.PromptForMFACode = true;
            authenticationResponseViewModel.Message = AppResources.LoginSMSConfigurationError;
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (InvalidSmsRoleTrustRelationshipException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            FormatGeneralError(username, authenticationResponseViewModel);
            return authenticationResponseViewModel;
        }
        catch (InvalidUserPoolConfigurationException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            FormatGeneralError(username, authenticationResponseViewModel);
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (MFAMethodNotFoundException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            // The username is formatted in as given here and in the bad-credentials and not-found
            // handlers below; unlike FormatGeneralError, no placeholder replaces an empty one.
            authenticationResponseViewModel.Message = string.Format(AppResources.LoginMFANotConfiguredError, username);
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (NotAuthorizedException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            authenticationResponseViewModel.Message = string.Format(AppResources.LoginBadCredentials, username);
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (PasswordResetRequiredException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            authenticationResponseViewModel.Message = AppResources.LoginNewPassword;
            App.AppLogger.LogWarning(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (ResourceNotFoundException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            FormatGeneralError(username, authenticationResponseViewModel);
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (SoftwareTokenMFANotFoundException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            authenticationResponseViewModel.Message = string.Format(AppResources.LoginMFATokenError, username);
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (TooManyRequestsException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            FormatGeneralError(username, authenticationResponseViewModel);
            App.AppLogger.LogWarning(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (UnexpectedLambdaException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            FormatGeneralError(username, authenticationResponseViewModel);
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (UserLambdaValidationException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            FormatGeneralError(username, authenticationResponseViewModel);
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (UserNotConfirmedException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            FormatGeneralError(username, authenticationResponseViewModel);
            App.AppLogger.LogWarning(awsException, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (UserNotFoundException awsException)
        {
            SetDefaultException(authenticationResponseViewModel, awsException);
            authenticationResponseViewModel.Message = string.Format(AppResources.LoginUsernameNotFound, username);
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, awsException.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
        catch (Exception exception)
        {
            if (exception is InvalidParameterException)
            {
                SetDefaultException(authenticationResponseViewModel, exception);
                FormatUserNotFound(username, authenticationResponseViewModel);
            }
            else
            {
                SetDefaultException(authenticationResponseViewModel, exception);
                FormatGeneralError(username, authenticationResponseViewModel);
            }
            // Any exception not matched above, including one thrown while building the request,
            // lands here, gets the generic message and is logged as an error.
            App.AppLogger.LogError(exception, "{Message}\n{Exception}", null, new object [] { authenticationResponseViewModel.Message, exception.NewtonsoftJsonStringify() });
            return authenticationResponseViewModel;
        }
    }

    /// <summary>
    /// Fills the localized general-error template with the username, substituting a placeholder
    /// when it is null or empty.
    /// </summary>
    private static void FormatGeneralError(string username, AuthenticationResponseViewModel authenticationResponseViewModel)
    {
        username = HandleEmptyUsername(username);
        authenticationResponseViewModel.Message = string.Format(AppResources.LoginGeneralError, username);
    }
    private static string HandleEmptyUsername(string username)
    {
        // Only null and "" are replaced; a whitespace-only username passes through unchanged.
        // Example: null becomes "Username Missing", while " " stays " ".
        username = string.IsNullOrEmpty(username)
            ? "Username Missing"
            : username;
        return username;
    }

    /// <summary>
    /// Resets the model to a failed, non-prompting state and counts the failure. The counter is
    /// static on AuthenticationResponseViewModel, so it spans instances and both login paths, and
    /// this method sets it back to zero only when escalating.
    /// </summary>
    private static void SetDefaultException(AuthenticationResponseViewModel authenticationResponseViewModel,
                                            Exception lastExceptionReported)
    {
        authenticationResponseViewModel.IsAuthenticated = false;
        authenticationResponseViewModel.AccessToken = string.Empty;
        authenticationResponseViewModel.PromptForMFACode = false;
        authenticationResponseViewModel.MFACode = string.Empty;
        // Example: starting from 0, the first two failures leave the count at 1 and then 2 and
        // return normally; the third reaches 3, resets it to 0 and throws.
        AuthenticationResponseViewModel.ContinuousErrorCount++;

        if (AuthenticationResponseViewModel.ContinuousErrorCount >= 3)
        {
            AuthenticationResponseViewModel.ContinuousErrorCount = 0;

            // Thrown from inside a catch block, this exception is not caught by the sibling
            // handlers. It propagates out of LoginAsync to the caller, carrying the exception that
            // triggered it, and the handler's message and logging lines never run.
            throw new HuntTagLoginException(true, AppResources.LoginMultipleLoginIssues, lastExceptionReported);
        }
    }

    /// <summary>
    /// Lazily creates one client per LoginManager. Anonymous credentials work because Cognito
    /// user-pool sign-in calls are unauthenticated API calls; the region comes from
    /// FallbackRegionFactory.
    /// </summary>
    private AmazonCognitoIdentityProviderClient GetCognitoClient()
    {
        if (_amazonCognitoIdentityProviderClient == null)
        {
            _amazonCognitoIdentityProviderClient =
                new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), FallbackRegionFactory.GetRegionEndpoint());
        }

        return _amazonCognitoIdentityProviderClient;
    }

    #endregion

    #region SRP - Cognito Service

    /// <summary>
    /// Runs the Secure Remote Password flow, so the password itself is not sent. It returns an
    /// authenticated model, an MFA-pending model carrying the session, a new-password model, or an
    /// error model built from the caught exception.
    /// </summary>
    private async Task<AuthenticationResponseViewModel> AuthenticateWithSrpAsync(string username, string password)
    {
        // Errors are reported on this fresh default model, so no state from earlier attempts
        // carries into the SRP path.
        var model = AuthenticationResponseViewModel.GetDefault();
        try
        {
            accessToken = string.Empty;

            var userPool = new CognitoUserPool(
                _cognitoOptions.userPoolId,
                _cognitoOptions.appClientId,
                GetCognitoClient(),
                _cognitoOptions.secret);

            // The field is already set at this point because GetCognitoClient ran while the pool's
            // arguments were evaluated; reordering these two objects would pass a null client on
            // an instance's first login.
            var user = new CognitoUser(
                username,
                _cognitoOptions.appClientId,
                userPool,
                _amazonCognitoIdentityProviderClient,
                _cognitoOptions.secret);

            var authRequest = new InitiateSrpAuthRequest()
            {
                Password = password
            };

            // ConfigureAwait(false) lets the continuation, including the catch handlers and
            // logging, run on a thread-pool thread rather than the caller's context.
            var authResponse = await user.StartWithSrpAuthAsync(authRequest).ConfigureAwait(false);

            // A non-null ChallengeName means Cognito wants another step before issuing tokens.
            // SMS_MFA and NEW_PASSWORD_REQUIRED are handled here; any other challenge falls
            // through to reading AuthenticationResult below.
            if (authResponse.ChallengeName != null)
            {
                if (authResponse.ChallengeName == ChallengeNameType.SMS_MFA)
                {
                    // SessionID must be returned so the follow-up LoginAsync call can put it in
                    // the RespondToAuthChallenge request; PromptForMFACode true routes that next
                    // call to LoginWithMFACode.
                    return new AuthenticationResponseViewModel
                    {
                        Session = authResponse.SessionID,
                        AccessToken = string.Empty,
                        IsAuthenticated = false,
                        PromptForMFACode = true,
                        MFACode = string.Empty
                    };
                }
                else if (authResponse.ChallengeName == ChallengeNameType.NEW_PASSWORD_REQUIRED)
                {
                    // Reported as a failed login with the new-password message; no challenge
                    // response is attempted here.
                    model.IsAuthenticated = false;
                    model.PromptForMFACode = false;
                    model.Message = AppResources.LoginNewPassword;

                    return model;
                }
            }

            // Kept in the instance field as well as returned in the model.
            accessToken = authResponse.AuthenticationResult.AccessToken;

            // The session id passes through to the new model alongside the token.
            return ValidateAccessToken(accessToken, authResponse.SessionID);
        }
        catch (AliasExistsException awsException)
        {
            SetDefaultException(model, awsException);
            model.Message = AppResources.LoginPortalAccountError;
            App.AppLogger.LogWarning(awsException, "{Message}\n{Exception}", null, new object [] { model.Message, awsException.NewtonsoftJsonStringify() });
            return model;
        }
        catch (InternalErrorException awsException)
        {
            SetDefaultException(model, awsException);
            FormatGeneralError(username, model);
            // Several SRP handlers log only the message, without the serialized exception that the
            // MFA path adds; the exception object itself is still passed to the logger.
            App.AppLogger.LogError(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (InvalidParameterException awsException)
        {
            SetDefaultException(model, awsException);
            model.Message = AppResources.LoginCredentialsEmpty;
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { model.Message, awsException.NewtonsoftJsonStringify() });
            return model;
        }
        catch (ArgumentNullException argumentNullException)
        {
            SetDefaultException(model, argumentNullException);
            model.Message = AppResources.LoginCredentialsEmpty;
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { model.Message, argumentNullException.NewtonsoftJsonStringify() });
            return model;
        }
        catch (InvalidPasswordException awsException)
        {
            SetDefaultException(model, awsException);
            model.Message = AppResources.LoginInvalidPassword;
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { model.Message, awsException.NewtonsoftJsonStringify() });

            return model;
        }
        catch (InvalidSmsRoleAccessPolicyException awsException)
        {
            SetDefaultException(model, awsException);
            model.Message = AppResources.LoginSMSConfigurationError;
            App.AppLogger.LogError(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (InvalidSmsRoleTrustRelationshipException awsException)
        {
            SetDefaultException(model, awsException);
            FormatGeneralError(username, model);
            App.AppLogger.LogError(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (InvalidUserPoolConfigurationException awsException)
        {
            SetDefaultException(model, awsException);
            FormatGeneralError(username, model);
            App.AppLogger.LogError(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (MFAMethodNotFoundException awsException)
        {
            SetDefaultException(model, awsException);
            model.Message = string.Format(AppResources.LoginMFANotConfiguredError, username);
            App.AppLogger.LogError(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (NotAuthorizedException awsException)
        {
            SetDefaultException(model, awsException);
            model.Message = string.Format(AppResources.LoginBadCredentials, username);
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { model.Message, awsException.NewtonsoftJsonStringify() });
            return model;
        }
        catch (PasswordResetRequiredException awsException)
        {
            SetDefaultException(model, awsException);
            model.Message = AppResources.LoginNewPassword;
            App.AppLogger.LogWarning(awsException, "{Message}\n{Exception}", null, new object [] { model.Message, awsException.NewtonsoftJsonStringify() });
            return model;
        }
        catch (ResourceNotFoundException awsException)
        {
            SetDefaultException(model, awsException);
            FormatGeneralError(username, model);
            App.AppLogger.LogError(awsException, "{Message}\n{Exception}", null, new object [] { model.Message, awsException.NewtonsoftJsonStringify() });
            return model;
        }
        catch (SoftwareTokenMFANotFoundException awsException)
        {
            SetDefaultException(model, awsException);
            model.Message = string.Format(AppResources.LoginMFATokenError, username);
            App.AppLogger.LogError(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (TooManyRequestsException awsException)
        {
            SetDefaultException(model, awsException);
            FormatGeneralError(username, model);
            App.AppLogger.LogWarning(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (UnexpectedLambdaException awsException)
        {
            SetDefaultException(model, awsException);
            FormatGeneralError(username, model);
            App.AppLogger.LogError(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (UserLambdaValidationException awsException)
        {
            SetDefaultException(model, awsException);
            FormatGeneralError(username, model);
            App.AppLogger.LogError(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (UserNotConfirmedException awsException)
        {
            SetDefaultException(model, awsException);
            FormatGeneralError(username, model);
            App.AppLogger.LogWarning(awsException, "{Message}.", null, new object [] { model.Message });
            return model;
        }
        catch (UserNotFoundException awsException)
        {
            SetDefaultException(model, awsException);
            // Unlike the MFA path, the not-found message goes through FormatUserNotFound, so an
            // empty username shows the placeholder.
            FormatUserNotFound(username, model);
            App.AppLogger.LogInformation("{Message}\n{Exception}", null, new object [] { model.Message, awsException.NewtonsoftJsonStringify() });
            return model;
        }
        catch (AmazonCognitoIdentityProviderException awsException)
        {
            // Catches any remaining Cognito service exception. It must stay after the specific
            // handlers, which derive from it, because C# rejects a catch clause for a derived type
            // placed after its base.
            SetDefaultException(model, awsException);

            // ErrorType.Unknown is treated as a credentials problem and gets the bad-credentials
            // message at warning level; any other error type gets the generic message and is
            // logged as an error.
            if (awsException.ErrorType == ErrorType.Unknown)
            {
                App.AppLogger.LogWarning(awsException, "Credentials for user {Username} are not valid.", null, username);
                model.Message = string.Format(AppResources.LoginBadCredentials, username);
                return model;
            }

            App.AppLogger.LogError(awsException, "General Identity Provider Cognito Exception - Username: {Username}.", null, username);
            FormatGeneralError(username, model);
            return model;
        }
        catch (Exception exception)
        {
            if (exception is InvalidParameterException)
            {
                SetDefaultException(model, exception);
                FormatUserNotFound(username, model);
            }
            else
            {
                SetDefaultException(model, exception);
                FormatGeneralError(username, model);
            }
            // Everything else, such as a failure while building the pool or user objects, gets the
            // generic message here and is logged as a warning, not at the error level the MFA path
            // uses.
            App.AppLogger.LogWarning(exception, "{Message}.", null, new object [] { model.Message });
            return model;
        }
    }
    /// <summary>
    /// Same pattern as FormatGeneralError, but it fills the not-found template.
    /// </summary>
    private static void FormatUserNotFound(string username, AuthenticationResponseViewModel authenticationResponseViewModel)
    {
        username = HandleEmptyUsername(username);
        authenticationResponseViewModel.Message = string.Format(AppResources.LoginUsernameNotFound, username);
    }

    /// <summary>
    /// Builds a new model from a token and a session id. CanReadToken decides the outcome: a string
    /// in JWT format gives an authenticated model holding the token, and anything else gives an
    /// unauthenticated one with an empty token. The session id is kept in both.
    /// </summary>
    private AuthenticationResponseViewModel ValidateAccessToken(string accessToken, string sessionId)
    {
        var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
        if (handler.CanReadToken(accessToken))
        {
            handler.ReadToken(accessToken);

            return new AuthenticationResponseViewModel
            {
                Session = sessionId,
                AccessToken = accessToken,
                IsAuthenticated = true,
                PromptForMFACode = false,
                MFACode = string.Empty
            };
        }

        return new AuthenticationResponseViewModel
        {
            Session = sessionId,
            AccessToken = string.Empty,
            IsAuthenticated = false,
            PromptForMFACode = false,
            MFACode = string.Empty
        };
    }

    #endregion
}
