// Stands in for the Cognito exceptions of AWSSDK.CognitoIdentityProvider (and AWSSDK.CognitoIdentity's TooManyRequestsException).
using System.Net;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
    /// <summary>
    /// Exceptions built here always have a null RequestId, unlike the SDK's, which take it from the
    /// service response.
    /// </summary>
    public class AmazonCognitoIdentityProviderException : AmazonServiceException
    {
        // Cognito's JSON errors carry no sender/receiver type, so ErrorType is Unknown as with the real client.
        internal AmazonCognitoIdentityProviderException(string message, string errorCode, HttpStatusCode statusCode)
            : base(message, ErrorType.Unknown, errorCode, null, statusCode)
        {
        }

        /// <summary>The exception class named by an error answer's "__type"; the base class for other names.</summary>
        internal static AmazonCognitoIdentityProviderException FromType(string type, string message, HttpStatusCode statusCode)
        {
            switch (type)
            {
                case "AliasExistsException":
                    return new AliasExistsException(message, statusCode);
                case "CodeMismatchException":
                    return new CodeMismatchException(message, statusCode);
                case "ExpiredCodeException":
                    return new ExpiredCodeException(message, statusCode);
                case "InternalErrorException":
                    return new InternalErrorException(message, statusCode);
                case "InvalidParameterException":
                    return new InvalidParameterException(message, statusCode);
                case "InvalidPasswordException":
                    return new InvalidPasswordException(message, statusCode);
                case "InvalidSmsRoleAccessPolicyException":
                    return new InvalidSmsRoleAccessPolicyException(message, statusCode);
                case "InvalidSmsRoleTrustRelationshipException":
                    return new InvalidSmsRoleTrustRelationshipException(message, statusCode);
                case "InvalidUserPoolConfigurationException":
                    return new InvalidUserPoolConfigurationException(message, statusCode);
                case "MFAMethodNotFoundException":
                    return new MFAMethodNotFoundException(message, statusCode);
                case "NotAuthorizedException":
                    return new NotAuthorizedException(message, statusCode);
                case "PasswordResetRequiredException":
                    return new PasswordResetRequiredException(message, statusCode);
                case "ResourceNotFoundException":
                    return new ResourceNotFoundException(message, statusCode);
                case "SoftwareTokenMFANotFoundException":
                    return new SoftwareTokenMFANotFoundException(message, statusCode);
                case "TooManyRequestsException":
                    return new TooManyRequestsException(message, statusCode);
                case "UnexpectedLambdaException":
                    return new UnexpectedLambdaException(message, statusCode);
                case "UserLambdaValidationException":
                    return new UserLambdaValidationException(message, statusCode);
                case "UserNotConfirmedException":
                    return new UserNotConfirmedException(message, statusCode);
                case "UserNotFoundException":
                    return new UserNotFoundException(message, statusCode);
                // An error type this switch does not list, such as LimitExceededException or
                // CodeDeliveryFailureException, becomes the base class here. The SDK throws its
                // own subclass for each error the service models, so a catch of that subclass
                // would not fire against this stub.
                default:
                    return new AmazonCognitoIdentityProviderException(message, type, statusCode);
            }
        }
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    /// <summary>
    /// These constructors are internal and take a status code, unlike the SDK's public constructors
    /// taking a message, so code outside these stub assemblies cannot create them.
    /// </summary>
    public class AliasExistsException : AmazonCognitoIdentityProviderException
    {
        internal AliasExistsException(string message, HttpStatusCode statusCode) : base(message, "AliasExistsException", statusCode)
        {
        }
    }

    public class CodeMismatchException : AmazonCognitoIdentityProviderException
    {
        internal CodeMismatchException(string message, HttpStatusCode statusCode) : base(message, "CodeMismatchException", statusCode)
        {
        }
    }

    public class ExpiredCodeException : AmazonCognitoIdentityProviderException
    {
        internal ExpiredCodeException(string message, HttpStatusCode statusCode) : base(message, "ExpiredCodeException", statusCode)
        {
        }
    }

    public class InternalErrorException : AmazonCognitoIdentityProviderException
    {
        internal InternalErrorException(string message, HttpStatusCode statusCode) : base(message, "InternalErrorException", statusCode)
        {
        }
    }

    public class InvalidParameterException : AmazonCognitoIdentityProviderException
    {
        internal InvalidParameterException(string message, HttpStatusCode statusCode) : base(message, "InvalidParameterException", statusCode)
        {
        }
    }

    public class InvalidPasswordException : AmazonCognitoIdentityProviderException
    {
        internal InvalidPasswordException(string message, HttpStatusCode statusCode) : base(message, "InvalidPasswordException", statusCode)
        {
        }
    }

    public class InvalidSmsRoleAccessPolicyException : AmazonCognitoIdentityProviderException
    {
        internal InvalidSmsRoleAccessPolicyException(string message, HttpStatusCode statusCode) : base(message, "InvalidSmsRoleAccessPolicyException", statusCode)
        {
        }
    }

    public class InvalidSmsRoleTrustRelationshipException : AmazonCognitoIdentityProviderException
    {
        internal InvalidSmsRoleTrustRelationshipException(string message, HttpStatusCode statusCode) : base(message, "InvalidSmsRoleTrustRelationshipException", statusCode)
        {
        }
    }

    public class InvalidUserPoolConfigurationException : AmazonCognitoIdentityProviderException
    {
        internal InvalidUserPoolConfigurationException(string message, HttpStatusCode statusCode) : base(message, "InvalidUserPoolConfigurationException", statusCode)
        {
        }
    }

    public class MFAMethodNotFoundException : AmazonCognitoIdentityProviderException
    {
        internal MFAMethodNotFoundException(string message, HttpStatusCode statusCode) : base(message, "MFAMethodNotFoundException", statusCode)
        {
        }
    }

    public class NotAuthorizedException : AmazonCognitoIdentityProviderException
    {
        internal NotAuthorizedException(string message, HttpStatusCode statusCode) : base(message, "NotAuthorizedException", statusCode)
        {
        }
    }

    public class PasswordResetRequiredException : AmazonCognitoIdentityProviderException
    {
        internal PasswordResetRequiredException(string message, HttpStatusCode statusCode) : base(message, "PasswordResetRequiredException", statusCode)
        {
        }
    }

    public class ResourceNotFoundException : AmazonCognitoIdentityProviderException
    {
        internal ResourceNotFoundException(string message, HttpStatusCode statusCode) : base(message, "ResourceNotFoundException", statusCode)
        {
        }
    }

    public class SoftwareTokenMFANotFoundException : AmazonCognitoIdentityProviderException
    {
        internal SoftwareTokenMFANotFoundException(string message, HttpStatusCode statusCode) : base(message, "SoftwareTokenMFANotFoundException", statusCode)
        {
        }
    }

    public class TooManyRequestsException : AmazonCognitoIdentityProviderException
    {
        internal TooManyRequestsException(string message, HttpStatusCode statusCode) : base(message, "TooManyRequestsException", statusCode)
        {
        }
    }

    public class UnexpectedLambdaException : AmazonCognitoIdentityProviderException
    {
        internal UnexpectedLambdaException(string message, HttpStatusCode statusCode) : base(message, "UnexpectedLambdaException", statusCode)
        {
        }
    }

    public class UserLambdaValidationException : AmazonCognitoIdentityProviderException
    {
        internal UserLambdaValidationException(string message, HttpStatusCode statusCode) : base(message, "UserLambdaValidationException", statusCode)
        {
        }
    }

    public class UserNotConfirmedException : AmazonCognitoIdentityProviderException
    {
        internal UserNotConfirmedException(string message, HttpStatusCode statusCode) : base(message, "UserNotConfirmedException", statusCode)
        {
        }
    }

    public class UserNotFoundException : AmazonCognitoIdentityProviderException
    {
        internal UserNotFoundException(string message, HttpStatusCode statusCode) : base(message, "UserNotFoundException", statusCode)
        {
        }
    }
}

namespace Amazon.CognitoIdentity.Model
{
    // Only caught by CustomerService; nothing here raises it.
    public class TooManyRequestsException : AmazonServiceException
    {
        /// <summary>
        /// Here it derives straight from AmazonServiceException, unlike the SDK, where it derives
        /// from AmazonCognitoIdentityException, so a catch of that class does not match it.
        /// </summary>
        internal TooManyRequestsException(string message) : base(message)
        {
        }
    }
}
