/*
 * Holds an item's title, text and description for binding. Every setter stores the value and
 * raises PropertyChanged with its own name, which CallerMemberName supplies. Title starts as
 * "Item".
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Launchpad.GALVADOR.ViewModels
{
    /// <summary>
    /// An item's details for ItemDetailPage
    /// </summary>
    public class ItemDetailViewModel : INotifyPropertyChanged
    {
        private string _title = "Item";
        private string _text;
        private string _description;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(); }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged(); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised even when the value didn't change; with no subscribers nothing happens.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
