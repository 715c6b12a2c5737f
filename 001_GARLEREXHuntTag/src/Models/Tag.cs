using System;
using System.Collections.Generic;
using System.Linq;
using GARLEREX.HuntTag.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// An electronic hunt tag (draw permit or over-the-counter tag) of a customer, with the units,
    /// subspecies, species classes and archery weapons its questionnaire offers.
    /// </summary>
    public class Tag : DataModelBase
    {
        /// <summary>
        /// Also the id of the tag's TagResponse.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }

        [ForeignKey(typeof(Customer))]
        public int CustomerId { get; set; }

        [ManyToOne]
        public Customer Customer { get; set; }

        public int Year { get; set; }

        public string Species { get; set; }

        public bool IsDrawHunt { get; set; }

        public int DrawTagId { get; set; }

        public int OTCTagId { get; set; }

        public string DrawSeason { get; set; }

        public string HuntNumber { get; set; }

        public string HuntDescription { get; set; }

        public DateTime? SaleDate { get; set; }

        public DateTime LegalHunt1StartDate { get; set; }

        public DateTime LegalHunt1EndDate { get; set; }

        public DateTime? LegalHunt2StartDate { get; set; }

        public DateTime? LegalHunt2EndDate { get; set; }

        public string TagValidationCode { get; set; }

        public string CarcassTransportationValidationCode { get; set; }

        public string HeadTransportationValidationCode { get; set; }

        public bool AskDidObserveTurkey { get; set; }

        public bool AskDidTurkeyHaveBeard { get; set; }

        public bool IsTagVoided { get; set; }

        public bool IsTagUsed { get; set; }

        /// <summary>
        /// Set when the tag no longer comes from the server; the row is kept.
        /// </summary>
        public bool IsDeleted { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<GMU> GMUS { get; set; } = new List<GMU>();

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<SubSpecies> SubSpecies { get; set; } = new List<SubSpecies>();

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<SpeciesClass> SpeciesClass { get; set; } = new List<SpeciesClass>();

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<OTCArcheryWeaponCode> OTCArcheryWeaponCodes { get; set; } = new List<OTCArcheryWeaponCode>();

        /// <summary>
        /// The hunt's description; without one, the year and species, e.g. "2024 Turkey".
        /// </summary>
        public string GetHuntDescription()
        {
            if (!string.IsNullOrWhiteSpace(HuntDescription))
            {
                return HuntDescription;
            }

            return $"{Year} {Species}".Trim();
        }

        /// <summary>
        /// "hunt number - permit number" for a draw hunt (e.g. "3042 - 118733"), the permit number
        /// alone for an over-the-counter tag.
        /// </summary>
        public string GetPermitHuntNumber()
        {
            if (!IsDrawHunt)
            {
                return OTCTagId.ToString();
            }

            return string.IsNullOrWhiteSpace(HuntNumber) ? DrawTagId.ToString() : $"{HuntNumber} - {DrawTagId}";
        }

        /// <summary>
        /// The tag's unit codes, e.g. "22, 23, 24A". An over-the-counter tag shows no units on its
        /// identification, so it gets an empty text.
        /// </summary>
        public string FormatGMUS(bool isOTC)
        {
            if (isOTC || GMUS == null)
            {
                return string.Empty;
            }

            return string.Join(", ", GMUS.Select(g => g.UnitVariantCode));
        }
    }
}
