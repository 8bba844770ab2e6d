/*
 * Colours a number by its sign, using the primary text resource for zero or positive values and
 * the danger resource for negatives.
 */
using System;
using Xamarin.Forms;
namespace Launchpad.GALVADOR.Converters
{
    class NegativeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double, so a boxed int fails this cast.
            if ((double)value >= 0) return App.Current.Resources["PrimaryTextColor"];

            return App.Current.Resources["DangerTextColor"];

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
