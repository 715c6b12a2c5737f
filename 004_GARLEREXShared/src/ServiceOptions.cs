using System.Collections.Generic;

namespace GARLEREX.Shared
{
    public class ServiceOptions
    {
        // Use this Url when you have a loadbalancer or reverse proxy
        public string ServiceEndpointUrl { get; set; }
        /// <summary>
        /// Named service URLs; the dictionary stays null when nothing is configured.
        /// </summary>
        public Dictionary<string, string> ServiceUrls { get; set; }
    }
}
