namespace GARLEREX.Shared.HuntTagApp.CloudWatch
{
    /// <summary>
    /// Event names logged to CloudWatch, split into API use and app use. Changing a value breaks
    /// continuity with events already logged under the old name.
    /// </summary>
    public class CloudWatchTags
    {
        private const string CLOUDWATCH_PREFIX = "CLOUDWATCH_";
        /// <summary>
        /// Adds the prefix to the suffix, so "X" gives "CLOUDWATCH_X".
        /// </summary>
        public static string GetCloudWatchName(string suffix)
        {
            return CLOUDWATCH_PREFIX + suffix;
        }

        /// <summary>
        /// Joins suffixes with no separator, so ("A", "B") gives "CLOUDWATCH_EXCEPTION_AB". With no
        /// suffixes it returns the bare prefix.
        /// </summary>
        public static string GetCloudWatchException(params string[] suffixes)
        {
            string join = "CLOUDWATCH_EXCEPTION_";
            foreach (var s in suffixes)
            {
                join += s;
            }
            return join;
        }
        /////
        // PRIVATE USE
        /////
        // Used by DependancyInjection.cs
        public const string API_DEPENDENCY_INJECTION = "API_DEPENDENCY_INJECTION";

        // Authorize (API GW) - AuthorizeHandler.cs (authenticate)
        public const string API_AUTHORIZE_HANDLER = "API_AUTHORIZE_HANDLER";
        public const string API_AUTHORIZE_HANDLER_SUCCESS = "API_AUTHORIZE_HANDLER_SUCCESS";
        public const string API_AUTHORIZE_HANDLER_HEADER = "API_AUTHORIZE_HANDLER_HEADER";

        // ConnectCustomer (API GW) - ConnectCustomerHandler.cs
        public const string API_CONNECT_CUSTOMER_HANDLER = "API_CONNECT_CUSTOMER_HANDLER"; // (connect to customer account with new token)
        public const string API_CONNECT_CUSTOMER_HANDLER_SUCCESS = "API_CONNECT_CUSTOMER_HANDLER_SUCCESS"; // (connect to customer account with new token)


        // CustomerAuthorizer (Token Authorizer)
        public const string API_CUSTOMER_AUTHORIZER_HANDLER = "API_CUSTOMER_AUTHORIZER_HANDLER";
        public const string API_CUSTOMER_AUTHORIZER_HANDLER_HEADER = "API_CUSTOMER_AUTHORIZER_HANDLER_HEADER";
        public const string API_CUSTOMER_AUTHORIZER_HANDLER_SUCCESS = "API_CUSTOMER_AUTHORIZER_HANDLER_SUCCESS";

        // CustomerData
        public const string API_CUSTOMER_DATA_HANDLER = "API_CUSTOMER_DATA_HANDLER"; // (bring down customer data - header)
        public const string API_CUSTOMER_DATA_HANDLER_SUCCESS = "API_CUSTOMER_DATA_HANDLER_SUCCESS"; // (bring down customer data - header)

        // SaveTag
        public const string API_SAVE_TAG_HANDLER = "API_SAVE_TAG_HANDLER"; // (used by restAPI - header)
        public const string API_SAVE_TAG_HANDLER_SUCCESS = "API_SAVE_TAG_HANDLER_SUCCESS"; // (used by restAPI - header)

        /////
        // CLIENT USE
        /////
        public const string APP_AUTHENTICATE_COGNITO = "APP_AUTHENTICATE_COGNITO"; // CognitoAuthentication.cs
        public const string APP_CUSTOMER_DATA_REQUEST = "APP_CUSTOMER_DATA_REQUEST";
        public const string APP_CUSTOMER_DATA_SUCCESS = "APP_CUSTOMER_DATA_SUCCESS"; // DataService - Bring customer download
        public const string APP_CUSTOMER_DATA_NOT_FOUND = "APP_CUSTOMER_DATA_NOT_FOUND";
        public const string APP_CUSTOMER_DATA_NO_CONNECTION = "APP_CUSTOMER_DATA_NO_CONNECTION";
        public const string APP_CUSTOMER_DATA_MISSING = "APP_CUSTOMER_DATA_MISSING";
        public const string APP_CUSTOMER_DATA_POLLY_TIMEOUT = "APP_CUSTOMER_DATA_POLLY_TIMEOUT";
        public const string APP_CUSTOMER_DATA_UNAUTHORIZED = "APP_CUSTOMER_DATA_UNAUTHORIZED";
        public const string APP_CUSTOMER_DATA_TOO_MANY_REQUESTS = "APP_CUSTOMER_DATA_TOO_MANY_REQUESTS";
        public const string APP_CUSTOMER_DATA_UNKNOWN_HOST = "APP_CUSTOMER_DATA_UNKNOWN_HOST";
        public const string APP_CUSTOMER_DATA_GENERAL_EXCEPTION = "APP_CUSTOMER_DATA_GENERAL_EXCEPTION";
        public const string APP_CUSTOMER_DATA_SERVICE = "APP_CUSTOMER_DATA_SERVICE";
        public const string APP_TAG_UPLOAD_ATTEMPT = "APP_TAG_UPLOAD_ATTEMPT"; // Count 
        public const string APP_TAG_UPLOAD_FAILURE = "APP_TAG_UPLOAD_FAILURE"; // When failes due to duplicate or other reason
        public const string APP_TAG_UPLOAD_EXCEPTION = "APP_TAG_UPLOAD_EXCEPTION"; // When exception thrown
        public const string APP_TAG_UPLOADED_UPDATE = "APP_TAG_UPLOADED_UPDATE"; // Client updating local data
        public const string APP_TAG_UPLOAD_SUCCESS = "APP_TAG_UPLOAD_SUCCESS"; // Success, added to datastore
        public const string APP_TAG_UPLOAD = "APP_TAG_UPLOAD"; // UploadViewModel.cs
        public const string APP_OVERRIDEAPPSETTINGS = "APP_OVERRIDEAPPSETTINGS"; // App Manager - Registers an override exists 

    }
}
