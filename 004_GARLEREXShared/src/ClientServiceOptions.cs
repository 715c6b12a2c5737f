/*
 * Holds a settable array of service URLs, left null unless assigned.
 */
namespace GARLEREX.Shared
{
    public class ClientServiceOptions
    {
        public string[] ServiceUrls { get; set; }
    }
}
