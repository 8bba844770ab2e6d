/*
 * Plain data classes for a crew duty. A FlightDuty carries its identity, version and publish time,
 * an array of CrewInfo for the people on duty, and an array of PostFlightInfo for the flights
 * flown. PreFlightInfo holds the planned side of a flight with its own crew array. PostFlightInfo
 * adds actual times, fuel figures and take-off and landing counts. No constructor fills anything
 * in, so every array starts as null and every DateTime as DateTime.MinValue until it is set.
 */
using System;

namespace Common
{

     public class CrewInfo //Person details
    {
        public string CrewID { get; set; }
        public string Surname { get; set; } //Surname
        public string FirstNames { get; set; }
        public string CrewRole { get; set; }
        public DateTime DutyStart { get; set; }
        public DateTime DutyEnd { get; set; }

        public CrewInfo()
        {
        }
    }
    
     public class PreFlightInfo //FlightDetails
    {
        public string FlightID { get; set; }
        public string FlightNumber { get; set; }
        public string ADEP { get; set; }
        public string ADEST { get; set; }
        public DateTime STD { get; set; }
        public DateTime STA { get; set; }
        public string Registration { get; set; }
        /// <summary>
        /// Crew listed for this one flight, kept apart from the duty-level CrewList on FlightDuty.
        /// </summary>
        public CrewInfo[] FlightCrew { get; set; }

        public PreFlightInfo()
        {

        }
    }

     public class PostFlightInfo //FlightDetails
    {
        public string FlightID { get; set; }
        public string FlightNumber { get; set; }
        public string ADEP { get; set; }
        public string ADEST { get; set; }
        public DateTime STD { get; set; }
        public DateTime STA { get; set; }
        public DateTime ATD { get; set; }
        public DateTime ATA { get; set; }
        public string Registration { get; set; }
        public int FuelUplift { get; set; }
        public double FuelSG { get; set; }
        public int FuelBurn { get; set; }
        /// <summary>
        /// The Rtg-prefixed members repeat ATD, ATA and the fuel figures under a second set of
        /// names, and this class keeps no link between the two sets.
        /// </summary>
        public DateTime RtgATD { get; set; }
        public DateTime RtgATA { get; set; }
        public int RtgFuelUplift { get; set; }
        public double RtgFuelSG { get; set; }
        public int RtgFuelBurn { get; set; }
        public int InstrumentTime { get; set; }
        public int NightTime { get; set; }
        public bool InstrumentApproach { get; set; }
        public string TakeOffPF { get; set; }
        public int TakeOffsDay { get; set; }
        public int TakeOffsNight { get; set; }
        public string LandingPF { get; set; }
        public int LandingsDay { get; set; }
        public int LandingsNight { get; set; }

        public PostFlightInfo()
        {

        }
    }

     public class FlightDuty
    {
        public string DutyID { get; set; }
        public int Version { get; set; }
        public DateTime PublishedTime { get; set; }
        public DateTime DutyDate { get; set; }
        public CrewInfo[] CrewList { get; set; }
        public PostFlightInfo[] FlightList { get; set; }

        public FlightDuty() 
        {
        }
    }
}
