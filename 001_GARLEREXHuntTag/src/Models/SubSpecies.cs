using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// A subspecies the questionnaire of a tag offers. Id is unique across tags.
    /// </summary>
    public class SubSpecies
    {
        [PrimaryKey]
        public int Id { get; set; }

        [ForeignKey(typeof(Tag))]
        public string TagId { get; set; }

        [ManyToOne]
        public Tag Tag { get; set; }

        public string Name { get; set; }
    }
}
