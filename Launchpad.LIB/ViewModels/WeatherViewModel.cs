/*
 * Wraps a WeatherModel for display, with read-only properties that read straight through to
 * Weather on each call. Weather must be assigned before any getter runs, since none of them checks
 * it for null. Temperatures are converted from Kelvin, and visibility is split into a value and a
 * unit; the other values pass through unchanged. None of the properties has a setter, so
 * PropertyChanged fires only when OnPropertyChanged is called from outside.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Launchpad.LIB.Models;

namespace Launchpad.LIB.ViewModels
{
    public class WeatherViewModel : INotifyPropertyChanged
    {
        public WeatherModel Weather { get; set; }


        #region Weather.Main
        public string WeatherMain
        {
            get { return Weather.WeatherMain; }
        }
        #endregion

        #region Weather.Description
        public string WeatherDescription
        {
            get { return Weather.WeatherDescription; }
        }
        #endregion

        #region Weather.Icon
        public string WeatherIcon
        {
            get { return Weather.WeatherIcon; }
        }
        #endregion

        #region Weather.Temperature.Current
        //Converted to celsius
        public double Temperature
        {
            // Subtracting 273.15 treats the model value as Kelvin: 293.15 becomes 20.
            get { return Weather.Temperature - 273.15; }
        }
        #endregion

        #region Weather.Temperature.FeelsLike
        //Converted to celsius
        public double FeelsLike
        {
            get { return Weather.FeelsLike - 273.15; }
        }
        #endregion

        #region Weather.Humidity.Value
        public double Humidity
        {
            get { return Weather.Humidity; }
        }
        #endregion

        #region Weather.WindDirection

        public double WindDirection
        {
            get { return Weather.WindDirection; }
        }


        #endregion


        public double WindSpeed
        {
            get { return Weather.WindSpeed; }
        }

        public double WindGust
        {
            get { return Weather.WindGust; }
        }

        public double Visibility
        {
            get
            {
                // Up to 2500 the raw value is returned as it is. Above that it is divided by 1000
                // and rounded to one decimal, so 6340 gives 6.3.
                return Weather.Visibility <= 2500 ? Weather.Visibility : Math.Round(Weather.Visibility/1000,1);
            }
        }

        public string VisibilityUnit
        {
            get
            {
                // Uses the same 2500 threshold as Visibility so that the value and unit always
                // agree: 2500 gives m, and 2501 gives km.
                return Weather.Visibility <= 2500 ? "m" : "km";
                
            }
        }

        #region Weather.Clouds.Value
        public int CloudCoverage
        {
            get { return Weather.CloudCoverage; }
        }
        #endregion

        public DateTime Sunrise => Weather.Sunrise;

        public DateTime Sunset => Weather.Sunset;
        #region Weather.KpIndex

        public int KpIndex { get { return Weather.KpIndex; } }

        #endregion

        #region Weather.SourceTime

        public DateTime SourceTime
        {
            get { return Weather.SourceTime; }
        }

        #endregion

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
