/*
 * Groups an API key, sender and recipient addresses with display names, and a flag.
 */
namespace GARLEREX.Shared
{
    public class SendGridOptions
    {
        public string APIKey { get; set; }

        public string FromEmail { get; set; }
        public string FromAlias { get; set; }

        public string ToEmail { get; set; }
        public string ToAlias { get; set; }

        /// <summary>
        /// False unless set, since it has no initializer.
        /// </summary>
        public bool SandboxMode { get; set; }
    }
}
