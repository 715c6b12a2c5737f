/*
 * One transportation leg for a tagged carcass, linked to its tag through TagResponseId.
 */
using System;
 
namespace GARLEREX.Shared.HuntTagApp.Models
{
    public class TransportationInfo
    {
        public Guid Id { get; set; }
        public string TagResponseId { get; set; }
        /// <summary>
        /// A byte, so ordering runs from 0 to 255 at most.
        /// </summary>
        public byte Order { get; set; }
        public string Transporter { get; set; }
        public string TransporterPhoneNumber { get; set; }
        public string Destination { get; set; }
        /// <summary>
        /// Held as text, so no date parsing or validation happens here.
        /// </summary>
        public string TransportationDate { get; set; }
        public string CarcassDescription { get; set; }
        public string TagHolderPhoneNumber { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ChangedOn { get; set; }
    }
}
