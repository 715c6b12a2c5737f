using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// A game management unit (hunt unit) a tag is valid in. Id is this row's own key, unique
    /// across tags; UnitVariantId identifies the unit itself.
    /// </summary>
    public class GMU
    {
        [PrimaryKey]
        public int Id { get; set; }

        [ForeignKey(typeof(Tag))]
        public string TagId { get; set; }

        [ManyToOne]
        public Tag Tag { get; set; }

        public int UnitVariantId { get; set; }

        public string UnitVariantCode { get; set; }
    }
}
