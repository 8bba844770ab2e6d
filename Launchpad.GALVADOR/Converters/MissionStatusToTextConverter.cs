/*
 * Turns a mission state into the label shown to the user, and two of the labels differ from the
 * enum names.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using static Launchpad.LIB.Models.MissionModel;

namespace Launchpad.GALVADOR.Converters
{

    class MissionStatusToTextConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the binding supplies anything other than a MissionState.
            MissionState status = (MissionState)value;
            string output = "";

            // Published is shown as Issued and Open as Draft, while the other four named states
            // show their own names.
            switch (status)
            {
                case MissionState.Closed:
                    output = "Closed";
                    break;
                case MissionState.Active:
                    output = "Active";
                    break;
                case MissionState.Published:
                    output = "Issued";
                    break;
                case MissionState.Open:
                    output = "Draft";
                    break;
                case MissionState.Unsaved:
                    output = "Unsaved";
                    break;
                case MissionState.Deleted:
                    output = "Deleted";
                    break;
                // Any value outside the six listed states, such as an integer cast to the enum,
                // gives Unknown instead of throwing.
                default:
                    output = "Unknown";
                    break;
            }

            return output;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
