/*
 * Holds one flight folio row for a mission: block times, nature of flight, sign-off, defects, fuel
 * and oil used, and battery use. Several setters raise PropertyChanged so that bound views
 * refresh. FlightTime and DischargeRate are computed on each read from the stored block times and
 * battery levels. Both are excluded from JSON and data-contract serialization, so only their
 * inputs are stored.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Launchpad.LIB.Models
{

    public class FlightFolioModel : INotifyPropertyChanged
    {
        #region ***************MISSION FOLIO TABLE***************
        public long IdFlightFolio { get; set; }
        public long IdMission { get; set; }
        public string FolioStatus { get; set; }
        public string Registration { get; set; }
        public int IdPilot { get; set; }
        public int IdRegistration { get; set; }
        private string _depart;
        public string Depart
        {
            get { return _depart; }
            // Calling OnPropertyChanged() with no argument relies on CallerMemberName to supply
            // the property's own name, here "Depart".
            set { _depart = value; OnPropertyChanged();}
        }

        private string _arrive;
        public string Arrive
        {
            get { return _arrive; }
            set {_arrive = value;OnPropertyChanged();}
        }

        private DateTime _offBlocks;
        public DateTime OffBlocks
        {
            get { return _offBlocks; }
            set { _offBlocks = value;OnPropertyChanged();}
        }
        private DateTime _onBlocks;
        public DateTime OnBlocks
        {
            get { return _onBlocks; }
            set {_onBlocks = value;OnPropertyChanged(); }
        }

        /// <summary>
        /// Example: off blocks at 10:00 and on blocks at 10:45 give 45 minutes. Being computed, it
        /// raises no change notification of its own.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public TimeSpan FlightTime => OnBlocks - OffBlocks;

        private string _flightNature;
        public string FlightNature
        {
            get { return _flightNature; }
            // Passing the name explicitly gives the same result as the caller-name default.
            set { _flightNature = value;OnPropertyChanged(nameof(FlightNature)); }
        }

        public string LosType { get; set; }

        public string Remarks { get; set; }
        public DateTime SignedTime { get; set; }
        public string SignedBy { get; set; }
        public string Maintenance { get; set; }
        public string Rectified { get; set; }
        public string Defects { get; set; }
        public double FuelUsed { get; set; }
        public double OilUsed { get; set; }
        public int IdBattery { get; set; }
        private string _battAssetNumber;
        public string BattAssetNumber
        {
            get { return _battAssetNumber; }
            set { _battAssetNumber = value; OnPropertyChanged(); }
        }

        private double _batteryStart;
        public double BatteryStart
        {
            get { return _batteryStart; }
            set { _batteryStart = value;OnPropertyChanged(); }
        }

        private double _batteryEnd;
        public double BatteryEnd
        {
            get { return _batteryEnd; }
            set { _batteryEnd = value;OnPropertyChanged(); }
        }

        public bool BatteryCycle { get; set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public double DischargeRate
        {
            get
            {
                // Gives the battery drop per minute of block time: start 100 and end 40 over 30
                // minutes gives 2.0. A zero or negative span returns 0, so no division by zero or
                // negative rate can come out.
                var timeUsed = (OnBlocks - OffBlocks).TotalMinutes;
                if (timeUsed > 0) { return (BatteryStart - BatteryEnd) / timeUsed; }
                return 0;
            }
        }

        public string TrackData { get; set; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; otherwise the null-conditional call
        /// does nothing.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
