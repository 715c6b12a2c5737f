/*
 * Records one hunt unit for a tag, with days hunted and whether the kill happened there;
 * SaveTagRequest.GMUSHunted holds these.
 */
using System;

namespace GARLEREX.Shared.HuntTagApp.Models
{
    public class GMUHunted
    {
        public Guid Id { get; set; }
        public string TagResponseId { get; set; }
        public int UnitVariantId { get; set; }
        public string HuntUnitVariantCode { get; set; }
        public int DaysHunted { get; set; }
        public bool IsKillUnit { get; set; }
    }
}
