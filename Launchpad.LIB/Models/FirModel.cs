/*
 * Holds one flight information region and turns its stored codes into usable values. Speed and
 * altitude units are stored as raw codes and read back as unit names. The three limit strings are
 * kept as given and are also exposed as integers through one shared parser.
 */
using System;
using System.Linq;
namespace Launchpad.LIB.Models
{
    public class FirModel
    {
        private string _speedUnit;
        private string _altitudeUnit;
        private string _firUpperLimit;
        private string _uirLowerLimit;
        private string _uirUpperLimit;


        public string Fir { get; set; }
        public string Name { get; set; }
        public string Indicator { get; set; }
        public string CruiseTable { get; set; }
        public string SpeedUnit
        {
            get
            {
                // The getter maps the stored code, so what is set and what is read differ. Setting
                // "1" reads back "KTS", and any other code, including null or "KTS" itself, reads
                // back as an empty string.
                return _speedUnit == "1" ? "KTS" : _speedUnit == "2" ? "MNO" : _speedUnit == "3" ? "KPH" : "" ;
            }

            set { _speedUnit = value; }
        }

        public string AltitudeUnit
        {
            get
            {
                return _altitudeUnit == "1" ? "FL" : (_altitudeUnit == "2" ? "M" : _altitudeUnit == "3" ? "FT" : "");
            }

            set { _altitudeUnit = value; }
        }

        public bool EntryReport { get; set; }

        public string Address { get; set; }


        public string FirUpperLimit
        {
            get { return _firUpperLimit; }
            set { _firUpperLimit = value; }
        }

            public string UirLowerLimit
            {
                get { return _uirLowerLimit; }
                set { _uirLowerLimit = value; }
            }

        public string UirUpperLimit
        {
            get { return _uirUpperLimit; }
            set { _uirUpperLimit = value; }
        }

        /// <summary>
        /// Each Value property parses its raw string again on every read, so it follows later
        /// changes to that string.
        /// </summary>
        public int? FirUpperLimitValue => GetLimitValue(_firUpperLimit);

        public int? UirLowerLimitValue => GetLimitValue(_uirLowerLimit);

        public int? UirUpperLimitValue => GetLimitValue(_uirUpperLimit);

        /// <summary>
        /// The checks run in this order: empty or whitespace gives null; all digits parse directly,
        /// so "5000" gives 5000; an FL prefix is dropped and the rest is multiplied by 100, so
        /// "FL245" gives 24500; "UNLTD" gives 99999; "GND" and "MSL" give 0; anything else gives
        /// null.
        /// </summary>
        private int? GetLimitValue(string limit)
        {
            if (string.IsNullOrWhiteSpace(limit)) { return null; }

            if (limit.All(char.IsNumber)) { return int.Parse(limit); }
            if (limit.StartsWith("FL")) { return int.Parse(limit.Replace("FL", "")) * 100; }
            if (limit == "UNLTD") { return 99999; }
            if (limit == "GND" || limit == "MSL") { return 0; }
            
            return null;
        }
    }
}
