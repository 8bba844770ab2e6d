/*
 * Plain data record of one weather observation, with its sun times, Kp index and source time.
 */
using System;

namespace Launchpad.LIB.Models
{
    public class WeatherModel
    {
        public string WeatherMain { get; set; }
        public string WeatherDescription { get; set; }
        public string WeatherIcon { get; set; }
        //Kelvin
        public double Temperature { get; set; }
        //Kelvin
        public double FeelsLike { get; set; }
        public double Humidity { get; set; }
        public double WindDirection { get; set; }
        public double WindSpeed { get; set; }
        public double WindGust { get; set; }
        //Metres
        public double Visibility { get; set; }
        public int CloudCoverage { get; set; }
        public DateTime Sunrise { get; set; }
        public DateTime Sunset { get; set; }
        /// <summary>
        /// This is an int, so a fractional Kp value loses its fraction when stored here.
        /// </summary>
        public int KpIndex { get; set; }
        public DateTime SourceTime { get; set; }
    }
}
