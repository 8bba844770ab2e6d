/*
 * Holds one defect with its dates, description and rectification details; an unset date reads as
 * DateTime.MinValue because both dates are non-nullable.
 */
using System;

namespace Launchpad.LIB.Models
{
    public class RpasDefectModel
    {
        public Int64 IdRpasDefect { get; set; }
        public Int64 IdFlightFolio { get; set; }
        public DateTime DefectDate { get; set; }
        public String Defect { get; set; }
        public String RectificationAction { get; set; }
        public DateTime RectifiedDate { get; set; }
        public String RectifiedBy { get; set; }
    }
}
