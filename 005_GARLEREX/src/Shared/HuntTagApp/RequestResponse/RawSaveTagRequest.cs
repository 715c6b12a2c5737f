/*
 * Text-only envelope for a save-tag upload.
 */
using GARLEREX.Shared.HuntTagApp.Models;
using System;

namespace GARLEREX.Shared.HuntTagApp.RequestResponse
{
    public class RawSaveTagRequest
    {
        public string Version { get; set; }
        public string DeviceId { get; set; }
        public string CustomerAccessToken { get; set; }
        public string AppId { get; set; }
        public string TagId { get; set; }
        /// <summary>
        /// The inner request travels as one string and must be deserialized before its fields can
        /// be used.
        /// </summary>
        public string SerializedSaveTagRequest { get; set; }
        public string Options { get; set; }
    }
}
