/*
 * Holds one flag, false by default, and one string, null until set.
 */
namespace GARLEREX.Shared
{
    public class GARLEREXOptions
    {
        public bool TimeMethods { get; set; }
        public string AWSAccountId { get; set; }
    }
}
