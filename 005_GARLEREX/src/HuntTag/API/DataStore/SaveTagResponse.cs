/*
 * Result for one saved tag: its id, success flag, processing time and failure message.
 */
using System;

namespace GARLEREX.HuntTag.API.DataStore
{
    public class SaveTagResponse
    {
        public string TagId { get; set; }
        public bool Success { get; set; }
        public DateTime ProcessedOn { get; set; }
        public string FailureMessage { get; set; }
    }
}
