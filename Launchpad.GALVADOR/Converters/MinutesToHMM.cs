/*
 * Formats a whole number of minutes as hours and two-digit minutes for display, and cannot convert
 * back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.Converters
{
    class MinutesToHMM : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int minutes = (int) value;

            int h = minutes / 60;
            // For 135 minutes, h is 2 and m is 15, which gives "2:15"; hours are not wrapped at
            // 24, so 1500 gives "25:00".
            int m = minutes % 60;

            return h.ToString() + ":" + m.ToString("00");

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
