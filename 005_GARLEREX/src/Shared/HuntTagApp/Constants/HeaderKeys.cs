/*
 * String constants for custom HTTP header names sharing the x-garlerex- prefix, plus one value
 * that goes inside the options header rather than naming a header. The response keys carry an
 * exception, a message and a status back to the caller, and X-Amzn-ErrorType is the header AWS
 * services use to report an error type. HTTP header names are case-insensitive, so the lowercase
 * spelling is a convention, not a requirement.
 */
namespace GARLEREX.Shared.HuntTagApp.Constants
{
    public static class HeaderKeys
    {
        public const string X_GARLEREX_SOURCE = "x-garlerex-source";
        public const string X_GARLEREX_COGNITOACCESSTOKEN = "x-garlerex-cognitoaccesstoken";
        public const string X_GARLEREX_CUSTOMERACCESSTOKEN = "x-garlerex-customeraccesstoken";
        public const string X_GARLEREX_JWTTOKEN = "x-garlerex-jwttoken";
        public const string X_GARLEREX_COGNITOUSERNAME = "x-garlerex-cognitousername";
        public const string X_GARLEREX_APPID = "x-garlerex-appid";
        public const string X_GARLEREX_DEVICEID = "x-garlerex-deviceid";
        public const string X_GARLEREX_TAGID = "x-garlerex-tagid";
        public const string X_GARLEREX_OVERRIDECUSTOMERID = "x-garlerex-overridecustomerid";
        /// <summary>
        /// Names a header that carries a whole save-tag request, unlike the single-value keys above
        /// it.
        /// </summary>
        public const string X_GARLEREX_SAVETAGREQUEST = "x-garlerex-savetagrequest";
        // OPTIONS NAMES
        public const string X_GARLEREX_OPTIONS = "x-garlerex-options";
        /// <summary>
        /// A value placed inside the x-garlerex-options header, not a header name itself.
        /// </summary>
        public const string X_GARLEREX_OPTIONS_TRIGGER_EXCEPTION = "trigger-exception";
        // END OPTIONS NAMES

        public const string X_GARLEREX_RESPONSE_EXCEPTION = "x-garlerex-response-exception";
        public const string X_GARLEREX_RESPONSE_MESSAGE = "x-garlerex-response-message";
        public const string X_GARLEREX_RESPONSE_STATUS = "x-garlerex-response-status";
        public const string X_AMZN_ERROR_TYPE = "X-Amzn-ErrorType";
    }
}
