using System;
using Syncfusion.ListView.XForms;
using System.Globalization;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.Converters
{
    /// <summary>
    /// This class converter takes in a list view and then tells the view how many items long the list 
    /// </summary>
    public class CheckListViewHeightConverter : IValueConverter
    {
        /// <summary>
        /// Value must be an ObservableCollection of Item and the converter parameter must be the
        /// SfListView. Any other value or parameter throws a NullReferenceException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Cast our item to a SFListView
            var sfListView = parameter as SfListView;

            // find out how many items we have in our collection.
            int iItems = (value as System.Collections.ObjectModel.ObservableCollection<Launchpad.LIB.Models.Checklists.Item>).Count;
            // Set the height of the ListView to the height in our list

            double dItemSize = sfListView.ItemSize;
            // Example: 5 items with an ItemSize of 40 give a height of 200.
            return iItems * dItemSize;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
