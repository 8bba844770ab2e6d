/*
 * Holds a list of timed float values; the list is null until it is assigned.
 */
using System;
using System.Collections.Generic;
namespace Launchpad.LIB.Models
{
    public class KpiModel
    {
        public List<Kpi> KpiValues { get; set; }

        public class Kpi
        {
            public DateTime StartTime { get; set; }

            public float Value { get; set; }
        }
    }
}
