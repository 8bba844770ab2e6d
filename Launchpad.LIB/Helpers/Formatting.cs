/*
 * Converts between a signed whole-minute count and "H:MM" text such as "-1:15", and
 * DurationToMinutes reads back what MinutesToDuration writes.
 */
using System;

namespace Launchpad.LIB.Helpers
{
    public static class Formatting
    {
        public static string MinutesToDuration(int minutes)
        {
            var result = "";

            if (minutes < 0)
                result = "-";

            minutes = Math.Abs(minutes);

            var remainder = 0;
            Math.DivRem(minutes, 60, out remainder);

            result = result +
                Math.Floor((double)(minutes / 60)).ToString() + ":" +
                remainder.ToString("00");

            return result;
        }

        public static int DurationToMinutes(string duration)
        {
            try
            {
                var parts = duration.Split(':');
                // For "-0:30" the hours parse to 0, so the sign comes from the leading "-" rather
                // than the number, giving -30. Any split or parse failure, a null input included,
                // returns -1.
                var minutes = Math.Abs(int.Parse(parts[0])) * 60 + int.Parse(parts[1]);
                return parts[0].StartsWith("-") ? -minutes : minutes;
            }
            catch 
            {
                return -1;
            }
        }
    }
}
