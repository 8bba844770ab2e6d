/*
 * Maps a JSON elevation reply: a status string and an array of results, each with an elevation, a
 * lat/lng location and a resolution, bound through lowercase JSON names.
 */
using System;
using Newtonsoft.Json;

namespace Launchpad.LIB.Models
{
    public class GooglePosition
    {
        [JsonProperty("results")]
        public Result[] Results { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class Result
    {
        [JsonProperty("elevation")]
        public double Elevation { get; set; }

        /// <summary>
        /// Converts metres to feet and rounds to an int: 1000 gives 3280.84, returned as 3281.
        /// </summary>
        public int ElevationImperial => (int)Math.Round(Elevation * 3.28084);

        [JsonProperty("location")]
        public Location Location { get; set; }

        [JsonProperty("resolution")]
        public double Resolution { get; set; }
    }

    public class Location
    {
        [JsonProperty("lat")]
        public double Lat { get; set; }

        [JsonProperty("lng")]
        public double Lng { get; set; }
    }
}
