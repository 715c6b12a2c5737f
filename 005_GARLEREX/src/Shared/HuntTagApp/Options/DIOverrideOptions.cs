/*
 * Override settings: whether to load hunt files, the Serilog level (Verbose when unset) and log
 * prefixes.
 */
using GARLEREX.Shared.HuntTagApp.RequestResponse;
using Serilog.Events;

namespace GARLEREX.Shared.HuntTagApp.Options
{
    public class DIOverrideOptions
    {
        public bool LoadHuntFiles { get; set; }
        public LogEventLevel LogLevel { get; set; }
        public string LogStreamPrefix { get; set; }
        public string LogGroupPrefix { get; set; }
    }
}
