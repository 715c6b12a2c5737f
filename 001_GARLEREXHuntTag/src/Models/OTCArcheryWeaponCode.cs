using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// An archery weapon an over-the-counter tag's questionnaire offers. Id is this row's own key,
    /// unique across tags; OTCArcheryWeaponCodeId is the weapon code's id sent with the answer.
    /// </summary>
    public class OTCArcheryWeaponCode
    {
        [PrimaryKey]
        public int Id { get; set; }

        [ForeignKey(typeof(Tag))]
        public string TagId { get; set; }

        [ManyToOne]
        public Tag Tag { get; set; }

        public int OTCArcheryWeaponCodeId { get; set; }

        public string Type { get; set; }
    }
}
