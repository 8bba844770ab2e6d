/*
 * Flat record of one aircraft row: identity, make and type, performance limits, time counters kept
 * as whole minutes, check and document expiry dates, and document fields held as strings. It has
 * no logic, so every value is stored exactly as it is assigned.
 */
using System;
namespace Launchpad.LIB.Models
{
    public class AircraftModel
    {
        #region ***************AIRCRAFT TABLE***************
        public int IdAircraft { get; set; }
        public int IdRpasType { get; set; }
        public string OperatorCode { get; set; }
        public string Registration { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Category { get; set; }
        public string Class { get; set; }
        public double CrzSpeed { get; set; }
        public double FlyAwayDistance { get; set; }
        public double MaxSpeed { get; set; }
        public double MaxWindSpeed { get; set; }
        public double Endurance { get; set; }
        public bool IntegratedCamera { get; set; }
        public string BodyColor { get; set; }
        public string SerialNumber { get; set; }
        public bool BvlosApproved { get; set; }
        public int EntryMinutes { get; set; }
        public string NextCheckDescription { get; set; }
        public int NextCheckDueMinutes { get; set; }
        public int TotalMinutes { get; set; }
        /// <summary>
        /// Unset dates stay at DateTime.MinValue, the value that other models here test against to
        /// mean not yet set.
        /// </summary>
        public DateTime NextCheckDueDate { get; set; }
        public DateTime CoRExpires { get; set; }
        public DateTime RLAExpires { get; set; }
        public string UserManual { get; set; }
        public string CertOfRegistration { get; set; }
        public string LetterOfApproval { get; set; }
        public string AcStatus { get; set; }
        public DateTime ExpiryDate { get; set; }
        #endregion

    }
}
