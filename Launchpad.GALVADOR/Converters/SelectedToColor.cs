/*
 * Highlights selected items with the Primary resource and leaves unselected ones transparent,
 * driven by a boolean binding.
 */
using System;
using Xamarin.Forms;
namespace Launchpad.GALVADOR.Converters
{
    class SelectedToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // A null or non-bool value throws on this unboxing cast.
            if (!(bool)value) return Color.Transparent;

            return App.Current.Resources["Primary"];
        } 




        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
