using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Launchpad.LIB.Models;

namespace Launchpad.GALVADOR.ViewModels
{
    /// <summary>
    /// The Kp index forecast as the weather page shows it: the Kp now (gauge) and the periods from the time of interest on
    /// </summary>
    public class KpiForecastViewModel : INotifyPropertyChanged
    {
        private DateTime _sunrise;
        private DateTime _sunset;
        /// <summary>
        /// Set when the instance is made. The gauge moves only when CurrentUTC is set again.
        /// </summary>
        private DateTime _currentUTC = DateTime.UtcNow;

        /// <param name="forecastTime">Time of interest, e.g. the mission start. Null for the whole forecast</param>
        /// <param name="kpis">Forecast periods</param>
        public KpiForecastViewModel(DateTime? forecastTime, List<KpiForecast> kpis)
        {
            ForecastTime = forecastTime;
            // A null list becomes empty, so CurrentKp is 0 and ForecastText is empty.
            Forecast = kpis ?? new List<KpiForecast>();
        }

        public DateTime? ForecastTime { get; }

        public List<KpiForecast> Forecast { get; }

        public DateTime Sunrise
        {
            get { return _sunrise; }
            set { _sunrise = value; OnPropertyChanged(); }
        }

        public DateTime Sunset
        {
            get { return _sunset; }
            set { _sunset = value; OnPropertyChanged(); }
        }

        public DateTime CurrentUTC
        {
            get { return _currentUTC; }
            // CurrentKp is derived from this value, so its binding is told as well.
            set
            {
                _currentUTC = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CurrentKp));
            }
        }

        /// <summary>
        /// Kp of the period holding the current time, 0 when the forecast does not cover it
        /// </summary>
        public double CurrentKp => KpAt(CurrentUTC);

        /// <summary>
        /// The periods from the one holding the time of interest on, a line each
        /// </summary>
        public string ForecastText
        {
            get
            {
                // Keeps periods ending after the time of interest, which includes the period
                // holding it. For 14:30, a 12:00–15:00 period is kept and a 09:00–12:00 period is
                // dropped.
                var periods = Forecast.Where(k => !ForecastTime.HasValue || k.Until > ForecastTime.Value).OrderBy(k => k.From);
                // For example, "05 12:00 - 15:00   Kp 3.3". A Kp of 3 prints as "3".
                return string.Join(Environment.NewLine, periods.Select(k => k.From.ToString("dd HH:mm") + " - " + k.Until.ToString("HH:mm") + "   Kp " + k.Value.ToString("0.#")));
            }
        }

        private double KpAt(DateTime time)
        {
            // From is inclusive and Until is exclusive. If periods overlap, the first one in the
            // list wins.
            KpiForecast period = Forecast.Find(k => k.From <= time & k.Until > time);
            return period != null ? period.Value : 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
