/*
 * Stores one tag's answers as a single SQLite row keyed by the tag id. For the kill unit,
 * subspecies and species class, the row stores only the id columns. The matching object properties
 * and the transportation list are relationship members, which SQLiteNetExtensions fills and writes
 * only through its WithChildren calls. The answers themselves are plain columns. The
 * transportation records have their own ready, confirmed and uploaded fields, kept apart from the
 * report's IsTagResponseReadyToUpload, IsUploaded and UploadedOn.
 */
using System;
using System.Collections.Generic;
using GARLEREX.HuntTag.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// The hunter's answers for one tag (harvest report or questionnaire) and its transportation
    /// records, kept until uploaded. Its members carry the names of the server's SaveTagRequest,
    /// which it is mapped to by name.
    /// </summary>
    public class TagResponse : DataModelBase
    {
        /// <summary>
        /// The id of the tag answered.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }

        public int DrawTagId { get; set; }

        public int OTCTagId { get; set; }

        public int DrawYear { get; set; }

        public string DrawSeason { get; set; }

        public string HuntNumber { get; set; }

        public bool DidHunt { get; set; }

        public bool DidTagAnimal { get; set; }

        public DateTime? TaggedOn { get; set; }

        /// <summary>
        /// The unit the animal was taken in (GMU.Id); 0 when none.
        /// </summary>
        [ForeignKey(typeof(GMU))]
        public int KillUnitId { get; set; }

        /// <summary>
        /// Not a column: SQLiteNetExtensions fills it from KillUnitId only when the response is
        /// read with its children, so after a plain read it stays null even when KillUnitId is set.
        /// </summary>
        [ManyToOne]
        public GMU KillUnit { get; set; }

        public bool UnableToRecover { get; set; }

        [ForeignKey(typeof(SubSpecies))]
        public int SubSpeciesId { get; set; }

        /// <summary>
        /// Loaded from SubSpeciesId the same way as KillUnit; when the response is written with
        /// children, SubSpeciesId is refreshed from this object's key, so a mismatch between the
        /// two resolves in favour of the object.
        /// </summary>
        [ManyToOne]
        public SubSpecies SubSpecies { get; set; }

        public string SubSpeciesAnswer { get; set; }

        [ForeignKey(typeof(SpeciesClass))]
        public int SpeciesClassId { get; set; }

        [ManyToOne]
        public SpeciesClass SpeciesClass { get; set; }

        public string SpeciesClassAnswer { get; set; }

        public int OTCArcheryWeaponCodeId { get; set; }

        public string ArcheryWeaponAnswer { get; set; }

        public int LeftAntlerPoints { get; set; }

        public int RightAntlerPoints { get; set; }

        public bool IsLeftAntlerBroken { get; set; }

        public bool IsRightAntlerBroken { get; set; }

        public bool DidObserveTurkey { get; set; }

        public int DidObserveTurkeyAnswer { get; set; }

        public string DidObserveTurkeyAnswerReadable { get; set; }

        public bool AskDidTurkeyHaveBeard { get; set; }

        public bool TurkeyDidHaveBeard { get; set; }

        public int TurkeyBeardLengthInches { get; set; }

        public bool IsTagAppliedOrQuestionnaireAnswered { get; set; }

        public DateTime? TaggingInstructionsConfirmedOn { get; set; }

        public bool IsTagResponseReadyToUpload { get; set; }

        public bool IsUploaded { get; set; }

        public DateTime? UploadedOn { get; set; }

        public bool IsTransportationInformationReadyToUpload { get; set; }

        public DateTime? TransportationInformationConfirmedOn { get; set; }

        public DateTime? TransportationInformationUploadedOn { get; set; }

        /// <summary>
        /// No CascadeDelete is set, so a cascading delete of a response does not reach its
        /// TransportationInfo rows. Starting as an empty list means records can be added to a new
        /// response without a null check.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<TransportationInfo> TransportationInfo { get; set; } = new List<TransportationInfo>();
    }
}
