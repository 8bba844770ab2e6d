/*
 * Describes one scheduled maintenance item for an aircraft, with flown and due minutes, checklist
 * data, findings and sign-off. Durations are TimeSpans built from the minute counts. Status is
 * worked out on each read.
 */
using System;
namespace Launchpad.LIB.Models
{
    public class MaintenanceModel
    {
        public int IdMaintenance { get; set; }
        public int IdAircraft { get; set; }
        public string Registration { get; set; }
        public string SerialNumber { get; set; }
        public DateTime StartTime { get; set; }
        public string Title { get; set; }
        public int FlownMinutes { get; set; }

        public TimeSpan FlownTime
        {
            // Minutes past 59 roll over, so 90 gives 1:30:00.
            get => new TimeSpan(0, FlownMinutes, 0);
        }

        public int DueMinutes { get; set; }
        public TimeSpan DueTime
        {
            get => new TimeSpan(0, DueMinutes, 0);
        }
        public TimeSpan RemainingTime
        {
            // Goes negative once flown minutes exceed due minutes: due 600 and flown 650 give
            // minus 50 minutes.
            get => TimeSpan.FromMinutes(DueMinutes - FlownMinutes);
        }
        public int IdChecklists { get; set; }
        public string ChecklistJson { get; set; }
        public string Findings { get; set; }
        public int IdPersonel { get; set; }
        public string RMT { get; set; }
        public DateTime SignedTime { get; set; }
        public string Mro { get; set; }
        public int IdFlightFolio { get; set; }
        public MaintenanceStatus Status //virtual field
        {
            // The order matters, so a signed item is Complete even if personnel is set. With no
            // personnel, a start today or later that is within the due minutes gives Next, and an
            // earlier start or minutes past due gives Overdue. Together these cover every case, so
            // Unknown comes back only for a negative IdPersonel. Dates are compared with today's
            // local date.
            get
            {
                

                //complete
                if (SignedTime > DateTime.MinValue) { return MaintenanceStatus.Complete; }
                //busy
                if (IdPersonel > 0) { return MaintenanceStatus.Busy; }
                //next
                if (IdPersonel == 0 && StartTime.Date >= DateTime.Now.Date && FlownMinutes <= DueMinutes) { return MaintenanceStatus.Next; }
                //overdue
                if (IdPersonel == 0 && (StartTime.Date < DateTime.Now.Date || FlownMinutes > DueMinutes)) { return MaintenanceStatus.Overdue; }

                //unknown
                return MaintenanceStatus.Unknown;
            }
        }
    }
}
