/*
 * Maps response header names onto properties for Newtonsoft.Json, using JsonProperty to bind
 * hyphenated keys such as "Content-Type" to valid C# property names.
 */
using Newtonsoft.Json;

namespace GARLEREX.HuntTag.Services
{
    public class Headers
    {
        [JsonProperty("Content-Type")]
        public string ContentType { get; set; }

        [JsonProperty("x-garlerex-response-status")]
        public string XGarlerexResponseStatus { get; set; }

        [JsonProperty("X-Amzn-ErrorType")]
        public string XAmznErrorType { get; set; }

        [JsonProperty("x-garlerex-response-exception")]
        public string XGarlerexResponseException { get; set; }
    }
}
