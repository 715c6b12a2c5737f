/*
 * Describes one tag report sent from the app: identity and draw details, harvest answers such as
 * antler points and turkey observations, and two child collections for hunted units and
 * transportation legs. String members start as string.Empty and the lists start empty, so a new
 * instance has no null strings or lists until something assigns null.
 */
using GARLEREX.Shared.HuntTagApp.Models;
using System;
using System.Collections.Generic;

namespace GARLEREX.Shared.HuntTagApp.RequestResponse
{
    public class SaveTagRequest
	{
		public string Id { get; set; }
		public int CustomerId { get; set; }
		public string DeviceId { get; set; }
		public int DrawTagId { get; set; }
		public int OTCTagId { get; set; }
		public int DrawYear { get; set; }
		public string DrawSeason { get; set; }
		/// <summary>
		/// Any DateTime left unset holds DateTime.MinValue with Kind Unspecified.
		/// </summary>
		public DateTime TaggedOn { get; set; }

		public DateTime UploadedOn { get; set; }
		public bool DidTagAnimal { get; set; }
		public string HuntNumber { get; set; } = string.Empty;
		public string OTCClassCode { get; set; } = string.Empty;
		/// <summary>
		/// Antler counts start at -1 rather than 0, so an untouched value differs from a reported
		/// zero points.
		/// </summary>
		public int LeftAntlerPoints { get; set; } = -1;
		public int RightAntlerPoints { get; set; } = -1;
		public bool DidHunt { get; set; }
		public bool UnableToRecover { get; set; }
		public bool IsLeftAntlerBroken { get; set; }
		public bool IsRightAntlerBroken { get; set; }
		public bool DidObserveTurkey { get; set; }
		/// <summary>
		/// Starts at -1 like the antler counts, while a text answer is kept separately below.
		/// </summary>
		public int DidObserveTurkeyAnswer { get; set; } = -1;
		public int KillUnitId { get; set; }
		public int SubSpeciesId { get; set; }
		public int SpeciesClassId { get; set; }
		public DateTime TaggingInstructionsConfirmedOn { get; set; }
		public bool AskDidTurkeyHaveBeard { get; set; }
		public bool TurkeyDidHaveBeard { get; set; }
		public int TurkeyBeardLengthInches { get; set; }
		public DateTime TransportationInformationUploadedOn { get; set; }
		public DateTime TransportationInformationConfirmedOn { get; set; }

		/// <summary>
		/// If user opts to upload tag with a different unit, capture the code from app
		/// </summary>
		public string KillUnitCode { get; set; } = string.Empty;

		/// <summary>
		/// "A" or "B" or "None-N/A"
		/// </summary>
		public string SubSpeciesAnswer { get; set; } = string.Empty;
		public string SpeciesClassAnswer { get; set; } = string.Empty;

		/// <summary>
		/// None-N/A, No, Yes but didn't shoot, Yes and shot one
		/// </summary>
		public string DidObserveTurkeyAnswerReadable { get; set; } = string.Empty;
		public string ArcheryWeaponAnswer { get; set; } = string.Empty;

		/// <summary>
		/// Being virtual, these lists can be overridden by a derived type, and both begin empty
		/// rather than null.
		/// </summary>
		public virtual List<GMUHunted> GMUSHunted { get; set; } = new List<GMUHunted>();
		public virtual List<TransportationInfo> TransportationInfo { get; set; } = new List<TransportationInfo>();
	}
}
