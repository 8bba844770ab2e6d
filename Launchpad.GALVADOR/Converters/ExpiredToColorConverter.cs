/*
 * Maps a DateTime binding value to one of two colour resources by comparing only its calendar date
 * with today's local date.
 */
using System;
using System.Globalization;

using Xamarin.Forms;
namespace Launchpad.GALVADOR.Converters
{
    public class ExpiredToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime date = (DateTime)value;
            // Time of day is dropped on both sides, so a date equal to today falls through to the
            // second resource.
            if (date.Date < DateTime.Now.Date)
            {
                return App.Current.Resources["AllGoodTextColor"];
            }

            return App.Current.Resources["DangerTextColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
