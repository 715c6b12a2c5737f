namespace GARLEREX.Shared
{
    public class ClientPolicyOptions
    {
        // Retry failed client requests
        public int RetriesPerRequest { get; set; } = 3;
        /// <summary>
        /// Fixed wait between retries, so the default 3 retries add up to about 3 seconds of
        /// waiting.
        /// </summary>
        public int MillisecondsBetweenAttempts { get; set; } = 1000;

        // Circuit breaker for client requests
        public int FailureThresholdCount { get; set; } = 10;
    }
}
