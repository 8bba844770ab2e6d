/*
 * Holds a mission summary that reports changes through INotifyPropertyChanged, but only for
 * MissionStatus and IsSelected. The other auto-properties change without notice, so a view bound
 * to them will not refresh.
 */
using System;
using System.ComponentModel;

using Launchpad.LIB.Models;

namespace Launchpad.LIB.Models.Exchange
{
    public class MissionExchange : INotifyPropertyChanged
    {
        public Int64 IdMission { get; set; }
        public Int32 IssueNumber { get; set; }
        private Int32 _missionStatus;
        public Int32 MissionStatus
        {
            get { return _missionStatus; }
            set { _missionStatus = value; OnPropertyChanged("MissionStatus"); }
        }
        public DateTime MissionStart { get; set; }
        public String Registration { get; set; }
        public String ClientName { get; set; }
        public String JobType { get; set; }
        public String LocationDescription { get; set; }
        public String FileNameFOM { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips raising the event when no handler is attached, and the name passed
        /// must match a property name for bindings to react.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
