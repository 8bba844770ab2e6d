/*
 * Presents a WeatherModel for data binding through read-only properties that read the current
 * Weather on every get. Temperatures are shifted by 273.15 from Kelvin to Celsius, and visibility
 * is given in metres or kilometres with a matching unit string. Replacing Weather raises no event,
 * so callers must invoke OnPropertyChanged to refresh bound views.
 */
using System;
using System.ComponentModel;
using Launchpad.LIB.Models;

namespace Launchpad.GALVADOR.ViewModels
{
    public class WeatherViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Must be set before any other property is read, since each dereferences it.
        /// </summary>
        public WeatherModel Weather { get; set; }
        public string WeatherMain => Weather.WeatherMain;
        public string WeatherDescription => Weather.WeatherDescription;
        public string WeatherIcon => Weather.WeatherIcon;
        public double Temperature => Weather.Temperature - 273.15;
        public double FeelsLike => Weather.FeelsLike - 273.15;
        public double Humidity => Weather.Humidity;
        public double WindDirection => Weather.WindDirection;
        public double WindSpeed => Weather.WindSpeed;
        public double WindGust => Weather.WindGust;
        public double Visibility
        { 
            get
            {
                // Shares the 2500 threshold with VisibilityUnit so value and unit agree; for
                // example, 8000 becomes 8 with "km".
                if (Weather.Visibility <= 2500) 
                    return Weather.Visibility;
                else
                    return Math.Round(Weather.Visibility / 1000, 1);
            }
        }
        public string VisibilityUnit
        {
            get
            {
                if (Weather.Visibility <= 2500)
                    return "m";
                else
                    return "km";
            }
        }
        public int CloudCoverage => Weather.CloudCoverage;
        public DateTime Sunrise => Weather.Sunrise;
        public DateTime Sunset => Weather.Sunset;
        public int KpIndex => Weather.KpIndex;
        public DateTime SourceTime => Weather.SourceTime;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes this a no-op when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
