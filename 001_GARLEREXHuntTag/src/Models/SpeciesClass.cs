using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// A species class (e.g. antlered, antlerless) the questionnaire of a tag offers. Id is unique
    /// across tags.
    /// </summary>
    public class SpeciesClass
    {
        [PrimaryKey]
        public int Id { get; set; }

        [ForeignKey(typeof(Tag))]
        public string TagId { get; set; }

        [ManyToOne]
        public Tag Tag { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The antler point questions are asked for this class.
        /// </summary>
        public bool IsAntlered { get; set; }
    }
}
