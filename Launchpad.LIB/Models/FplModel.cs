/*
 * Builds an ICAO-style FPL message text from its fields. The constructor creates every nested part
 * so that the FPL getter can read them without null checks. Callers fill in the parts and then
 * read FPL, which assembles seven dash-led lines, ends each with a newline (so the text has a
 * trailing one) and upper-cases the whole result. The nested classes group the values for each
 * numbered item.
 */
using System;
using System.Collections.Generic;

namespace Launchpad.LIB.Models
{
    public class FplModel
    {
        public FplModel()
        {
            Flight_8 = new Flight();
            Aircraft_9 = new Aircraft();
            Equipment_10 = new Equipment();
            Departure_13 = new Departure();
            Cruise_15 = new Cruise();
            Destination_16 = new Destination();
            // new TimeSpan() is zero, which the FPL getter treats as no endurance.
            Endurance = new TimeSpan();
            SurvivalEquipment = new Survival();
            SurvivalDinghies = new Dinghies();
        }

        public string AircraftIdentity { get; set; }
        public Flight Flight_8 { get; set; }
        public Aircraft Aircraft_9 { get; set; }
        public Equipment Equipment_10 { get; set; }
        public Departure Departure_13 { get; set; }
        public Cruise Cruise_15 { get; set; }
        public Destination Destination_16 { get; set; }
        public string OtherInformation_18 { get; set; }
        public TimeSpan Endurance { get; set; }
        public int? PersonsOnBoard { get; set; }
        public string EmergencyRadios { get; set; }
        public Survival SurvivalEquipment { get; set; }
        public Dinghies SurvivalDinghies { get; set; }
        public string AircraftColorMarkings { get; set; }
        public string N { get; set; }
        public string PilotInCommand { get; set; }

        public class Flight
        {
            /// <summary>
            /// These are public fields rather than properties, and both are written back to back
            /// straight after the identity.
            /// </summary>
            public string Rules;
            public string Type;
        }
        public class Aircraft
        {
            public int Number { get; set; }
            public string Type { get; set; }
            public string WakeTurbulance { get; set; }
        }
        public class Equipment
        {
            public string Navigation { get; set; }
            public string SSR { get; set; }
        }
        public class Departure
        {
            public string Aerodrome { get; set; }
            public DateTime TimeUTC { get; set; }
        }

        public class Cruise
        {
            public string SpeedUnit { get; set; } //N, M or K
            public int CruiseSpeed { get; set; }
            public string FlightLevel { get; set; }
            public string Route { get; set; }
        }

        public class Destination
        {
            public string Aerodrome { get; set; }
            public TimeSpan EET { get; set; }
            public string Alternate1 { get; set; }
            public string Alternate2 { get; set; }
        }
        public class Survival
        {
            public string S { get; set; }
            public string J { get; set; }
        }

        public class Dinghies
        {
            public int Number { get; set; }
            public int Capacity { get; set; }
            public string Cover { get; set; }
        }

        public string FPL
        {
            get
            {
                var flight = "";
                // Persons on board print as three digits, so 4 becomes "004"; an unset value gives
                // "TBA".
                var POB = (PersonsOnBoard is null ? "TBA" :  ((int)PersonsOnBoard).ToString("000"));
                // Worked parts: identity "ZS-ABC" loses its hyphen and becomes ZSABC. An aircraft
                // count of 1 or less is omitted, while 2 prints as 02. The departure time is added
                // as HHmm only when it is later than DateTime.MinValue. Speed 120 prints as 0120.
                // The EET and both alternates are trimmed as one group, so FAOR with 1h30 and no
                // alternates gives FAOR0130. E/ is left empty for zero endurance, and D/ is filled
                // only when there is at least one dinghy, as number, capacity, C, cover.
                var lines = new List<string>
                {
                    "(FPL-"+AircraftIdentity.Replace("-","")+" -"+Flight_8.Rules+Flight_8.Type,
                    "-" + (Aircraft_9.Number <= 1 ? "" : Aircraft_9.Number.ToString("00")) + Aircraft_9.Type + "/" + Aircraft_9.WakeTurbulance + "-" + Equipment_10.Navigation + "/" + Equipment_10.SSR,
                    "-" + Departure_13.Aerodrome + (Departure_13.TimeUTC > DateTime.MinValue ? Departure_13.TimeUTC.ToString("HHmm") : ""),
                    "-" + Cruise_15.SpeedUnit + Cruise_15.CruiseSpeed.ToString("0000") + Cruise_15.FlightLevel + " " + Cruise_15.Route,
                    "-" + (Destination_16.Aerodrome + ((Destination_16.EET.TotalMinutes > 0 ? Destination_16.EET.ToString("hhmm") : "    ") + " " + Destination_16.Alternate1 + " " + Destination_16.Alternate2).Trim()),
                    "-" + OtherInformation_18,
                    $"-E/{(Endurance.TotalMinutes > 0 ? Endurance.ToString("hhmm") : "")} P/{POB} R/{EmergencyRadios} S/{SurvivalEquipment.S} J/{SurvivalEquipment.J} D/{(SurvivalDinghies.Number > 0 ? $"{SurvivalDinghies.Number} {SurvivalDinghies.Capacity} C {SurvivalDinghies.Cover}" : "")} A/{AircraftColorMarkings} N/{N} C/{PilotInCommand})",
                };

                // ToUpper then raises every letter, free-text fields included.
                foreach (var line in lines) { flight += line + "\n"; }
                return flight.ToUpper();
            }
        }
    }
}
