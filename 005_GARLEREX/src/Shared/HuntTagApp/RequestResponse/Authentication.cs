namespace GARLEREX.Shared.HuntTagApp.RequestResponse
{
    /// <summary>
    /// First sign-in step. Cognito identity details go in here, and the matching response carries a
    /// customer access token back.
    /// </summary>
    public class CognitoAuthenticationRequest
    {
        /// <summary>
        /// Cognito Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Unique identifier of device submiting the reqeust
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Validated JWT Token
        /// </summary>
        public string JWTToken { get; set; }

        /// <summary>
        /// Current application identifier
        /// </summary>
        public string AppId { get; set; }
        /// <summary>
        /// Optional customer ID override. HeaderKeys has a matching x-garlerex-overridecustomerid
        /// key for the same value.
        /// </summary>
        public string OverrideCustomerId { get; set; }

    }

    public class CognitoAuthenticationResponse
    {
        /// <summary>
        /// If the ID is valid, authentication is true
        /// </summary>
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// If authentication is true, generate a new generic token to be used for all future call
        /// </summary>
        public string CustomerAccessToken { get; set; }
    }

    /// <summary>
    /// Second sign-in step. The customer access token from the Cognito step is presented together
    /// with the device and app identifiers.
    /// </summary>
    public class CustomerAuthenticationRequest
    {
        /// <summary>
        /// Designates which system is being used to login, currently only application supported
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Login username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Client token
        /// </summary>
        public string CustomerAccessToken { get; set; }

        /// <summary>
        /// Unique identifier of device submiting the reqeust
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Application identifier
        /// </summary>
        public string AppId { get; set; }
        /// <summary>
        /// Optional customer ID override, the same field as in the Cognito request.
        /// </summary>
        public string OverrideCustomerId { get; set; }
    }

    /// <summary>
    /// When IsAuthenticated is false, read the reason code and text; CustomerId then stays at its
    /// default of 0 unless set.
    /// </summary>
    public class CustomerAuthenticationResponse
    {
        /// <summary>
        /// Customer ID given credentials
        /// </summary>
        public int CustomerId { get; set; }

        /// <summary>
        /// New client token given authentication
        /// </summary>
        public string CustomerAccessToken { get; set; }

        /// <summary>
        /// Authentication success/fail flag
        /// </summary>
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Failed sign in reason code
        /// </summary>
        public int AuthenticationFailedReasonCode { get; set; }

        /// <summary>
        /// Human readable reason response (error)
        /// </summary>
        public string AuthenticationFailedReason { get; set; }

        /// <summary>
        /// Pass through from requesting system
        /// </summary>
        public string AuthenticationSource { get; set; }
    }
}
