/*
 * Picks a display colour for a mission state; Published and Active share the same green and any
 * other state stays white.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using static Launchpad.LIB.Models.MissionModel;

namespace Launchpad.GALVADOR.Converters
{
    class MissionStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MissionState status = (MissionState)value;
            var color = Color.White;

            // The chain is checked in order and each state matches at most one branch, so Unsaved,
            // Deleted or an unlisted value keeps the white default.
            if (status == MissionState.Published) color = Color.MediumSeaGreen;
            else if (status == MissionState.Active) color = Color.MediumSeaGreen;
            else if (status == MissionState.Open) color = Color.FromHex("#75baff");
            else if (status == MissionState.Closed) color = Color.FromHex("#ffba75");

            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
