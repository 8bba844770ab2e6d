/*
 * Describes one area with its source, type, identity, name and contact details, plus a numeric
 * distance and a string bearing and lower limit.
 */
using System;
namespace Launchpad.LIB.Models
{
    public class AreasWithinFAZModel
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting one shifts the
        /// value of every later member.
        /// </summary>
        public enum AreaTypes
        {
            Aerodrome,
            Helipad,
            CTR,
            DangerArea,
            RestrictedArea,
            ProhibitedArea,
            SpecialRulesArea,
            UnontrolledArea,
            Unknown
        }

        public string Source { get; set; }
        /// <summary>
        /// Type is a string rather than an AreaTypes value, so any mapping to the enum is up to the
        /// caller.
        /// </summary>
        public string Type { get; set; }

        public string Identity { get; set; }
        public string Name { get; set; }
        public string Callsign { get; set; }
        public string Frequency { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
        public double Distance { get; set; }
        public string Bearing { get; set; }
        public string LowerLimit { get; set; }
        public string Tag { get; set; }


    }
}
