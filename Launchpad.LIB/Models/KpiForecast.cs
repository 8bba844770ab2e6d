/*
 * Holds one forecast value for the span from From to Until. The values are set through the
 * constructor, but every property can still be changed afterwards.
 */
using System;
namespace Launchpad.LIB.Models
{
    public class KpiForecast
    {
        public KpiForecast(DateTime from, DateTime until, double value)
        {
            From = from;
            Until = until;
            Value = value;
        }
        public DateTime From { get; set; }

        public DateTime Until { get; set; }

        public double Value { get; set; }
    }
}
