/*
 * Settings with defaults for hunt tag behaviour. Nullable annotations are off, so the string
 * members raise no null warnings.
 */
#nullable disable

namespace GARLEREX.Shared.HuntTagApp.Options
{

    public class HuntTagOptions
    {
        public bool FilterTagsByCurrentYearOnwards { get; set; } = true;
        public bool UseLocalHuntFiles { get; set; } = true;
        public bool AllowCustomerIdBypass { get; set; }
        public bool AllowSecondDataContext { get; set; }
        public int DemoCustomerId { get; set; }
        public string DemoCustomerUsername { get; set; }
        public int MaximumFutureJWTExpirationYears { get; set; } = 3650;
        public string AdditionalContextPrefix { get; set; }

        /// <summary>
        /// Held as one string rather than a collection, so any splitting into separate codes
        /// happens outside this class.
        /// </summary>
        public string ValidSpeciesCodes { get; set; }
    }
}
