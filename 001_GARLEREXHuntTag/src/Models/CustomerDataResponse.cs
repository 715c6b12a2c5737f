namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// The reply of the customerdata call: the customer with dependents, licences and tags.
    /// </summary>
    public class CustomerDataResponse
    {
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Base64 text of the failure message when IsSuccess is false.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// What produced the reply; only logged.
        /// </summary>
        public string Source { get; set; }

        public Customer Customer { get; set; }
    }
}
