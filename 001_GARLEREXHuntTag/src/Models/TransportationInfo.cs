using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// One hand-off of the carcass entered on the transportation form (Order 1 or 2). The server's
    /// GARLEREX.Shared.HuntTagApp.Models.TransportationInfo is mapped from it.
    /// </summary>
    public class TransportationInfo
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [ForeignKey(typeof(TagResponse))]
        public string TagResponseId { get; set; }

        /// <summary>
        /// Saving this record with its children saves the tag response too.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeInsert)]
        public TagResponse TagResponse { get; set; }

        public byte Order { get; set; }

        /// <summary>
        /// Whether the carcass is transported (the form's yes/no answer).
        /// </summary>
        public bool IsTransport { get; set; }

        public DateTime TransportationDate { get; set; }

        public string Transporter { get; set; }

        public string TransporterPhoneNumber { get; set; }

        public string Destination { get; set; }

        public string CarcassDescription { get; set; }

        public string TagHolderPhoneNumber { get; set; }
    }
}
