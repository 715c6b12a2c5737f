using System;
using GARLEREX.HuntTag.Data;
using SQLite;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// A unit hunted for a tag response, with the days spent there. The rows of a response are
    /// found by TagId (the response's id) and replaced as a whole. The server's
    /// GARLEREX.Shared.HuntTagApp.Models.GMUHunted is mapped from it.
    /// </summary>
    public class GMUHunted : DataModelBase
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string TagId { get; set; }

        /// <summary>
        /// The unit's GMU.UnitVariantId.
        /// </summary>
        public int GMUId { get; set; }

        public string HuntUnitVariantCode { get; set; }

        public int DaysHunted { get; set; }

        public bool IsKillUnit { get; set; }
    }
}
