/*
 * Holds one mission as a flat record: status and issue details, dispatcher, client and crew
 * identifiers, site description, equipment counts, pre-flight checks, risk lists, airspace and
 * flight plan entries, emergency contacts and a set of File-prefixed strings. Equipment is held as
 * text such as AircraftList rather than as objects, and crew and aircraft as integer identifiers.
 * ShallowClone gives a field-by-field copy, and MissionState fixes the meaning of each status
 * number.
 */
using System;
using Launchpad.LIB.Models;

namespace Launchpad.LIB.Models
{
    public class MissionModel
    {
        public long IdMission { get; set; }
        /// <summary>
        /// Since Deleted is 0, a newly created MissionModel reads as Deleted until its status is
        /// set.
        /// </summary>
        public MissionState MissionStatus { get; set; }
        public Int32 IssueNumber { get; set; }
        public DateTime IssueTime { get; set; }
        public String OperatorCode { get; set; }
        public Int32 IdDispatcher { get; set; }
        public Int32 IdClient { get; set; }
        public String JobType { get; set; }
        public String LosType { get; set; }
        public String LocationDescription { get; set; }
        public DateTime MissionStart { get; set; }
        public DateTime MissionEnd { get; set; }
        public Int32 EstimatedFlightDuration { get; set; }
        public String JobNotes { get; set; }
        public Int32 IdPilot { get; set; }
        public Int32 IdObserver { get; set; }
        public Int32 IdSpotter { get; set; }
        public Int32 IdSecurity { get; set; }
        public Int32 IdAircraft { get; set; }
        /// <summary>
        /// These list fields are single strings, and nothing here fixes how the items inside them
        /// are separated.
        /// </summary>
        public String AircraftList { get; set; }
        public String BatteryList { get; set; }
        public String CameraList { get; set; }
        public String VhfRadioList { get; set; }
        public Int32 NumberFireExtinguishers { get; set; }
        public Int32 NumberCones { get; set; }
        public Int32 NumberFirstAidKits { get; set; }
        public Int32 NumberHelipads { get; set; }
        public Int32 NumberSafetySigns { get; set; }
        public Int32 NumberHandHeld2Ways { get; set; }
        public Int32 NumberReflectiveJackets { get; set; }
        public Int32 NumberCordonTape { get; set; }
        public String RefAddress { get; set; }
        public Double RefLatitude { get; set; }
        public Double RefLongitude { get; set; }
        public Int32 Elevation { get; set; }
        public String TakeOffLandingSite { get; set; }
        public String PrimaryTakeOffPoint { get; set; }
        public String PrimaryLandingPoint { get; set; }
        public String SiteTerrain { get; set; }
        public String SiteHazards { get; set; }
        public String SiteRestrictions { get; set; }
        public String SiteSensitivities { get; set; }
        public String SitePeopleLocation { get; set; }
        public String SiteFootpaths { get; set; }
        public String SiteLivestock { get; set; }
        public String SiteAccessPoints { get; set; }
        public String PayloadInformation { get; set; }
        /// <summary>
        /// The Check fields are integers rather than Booleans, so nothing here limits them to 0 and
        /// 1.
        /// </summary>
        public Int32 CheckEmsInformed { get; set; }
        public Int32 CheckAdditionalObserver { get; set; }
        public Int32 CheckPermissions { get; set; }
        public Int32 CheckAdditionalSecurity { get; set; }
        public Int32 CheckRoadClosures { get; set; }
        public Int32 CheckSafetyOfficerOnSite { get; set; }
        public Int32 CheckCordonOffRequired { get; set; }
        public Int32 CheckSpectrumRequired { get; set; }
        public Int32 CheckWalkRequired { get; set; }
        public String CheckOther0 { get; set; }
        public String CheckOther1 { get; set; }
        public String CheckOther2 { get; set; }
        public String RisksGeneralList { get; set; }
        public String RisksRpasList { get; set; }
        public String AirspaceClass { get; set; }
        public Boolean AirspaceIsControlled { get; set; }
        public String AirspaceCallsign { get; set; }
        public String AirspaceFrequency { get; set; }
        public Double FAZDistance { get; set; }
        public String AreasWithinFazList { get; set; }
        public String ATCReference { get; set; }
        public String FPLReference { get; set; }
        public String TakeOffCall { get; set; }
        public String LandingCall { get; set; }
        public String FPL18_SSR { get; set; }
        public String FPL18_VFR { get; set; }
        public String FPL18_RMK { get; set; }
        public String EmergATC { get; set; }
        public String EmergAirport { get; set; }
        public String EmergPolice { get; set; }
        public String EmergPvtHospital { get; set; }
        public String EmergGovHospital { get; set; }
        public String EmergFireService { get; set; }
        public String EmergAmbulanceService { get; set; }
        public String EmergMunicipality { get; set; }
        public String EmergExplosiveUnit { get; set; }
        public String FileFaz { get; set; }
        public String FileSite { get; set; }
        public String FileTerrain { get; set; }
        public String FileAltnLZ { get; set; }
        public String FileLandOwnerPermission { get; set; }
        public String FileRoadClosureApproval { get; set; }
        public String FileMunicipalApproval { get; set; }
        public String FileSupplementary { get; set; }
        public String FileWeather { get; set; }
        public String FileWeatherActual { get; set; }
        public String FileNotams { get; set; }
        public String FileFolios { get; set; }
        public String FileNameFOM { get; set; }
        public String FileNameSOR { get; set; }
        public String Report { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field, and all fields here are strings, numbers, DateTimes
        /// or the enum, so changing a property on the copy leaves the original untouched. Called on
        /// a MissionDetailExchange it returns that derived type, and the copy then shares the same
        /// Operator, Client and list objects.
        /// </summary>
        public MissionModel ShallowClone()
        {
            return (MissionModel)this.MemberwiseClone();
        }

        /// <summary>
        /// The numeric values are explicit, so a status stored as its integer and cast back keeps
        /// its meaning as long as these numbers stay unchanged.
        /// </summary>
        public enum MissionState
        {
            Deleted = 0,
            Unsaved = 1,
            Open = 2,
            Published = 3,
            Active = 4,
            Closed = 5,
            Cancelled = 6
        }

    }
}
