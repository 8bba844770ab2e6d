/*
 * Wraps a Checklist for binding: the name, items and completed time are read from it, and setting
 * TimeCompleted writes through to it. DateTime.MinValue stands for not completed. The two static
 * helpers turn a completed time into display text and a title colour, and ChecklistGroupViewModel
 * reuses them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Launchpad.LIB.Models.Checklists;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.ViewModels
{
    /// <summary>
    /// A checklist as the checklist manager lists it and the checklist page works it through
    /// </summary>
    public class ChecklistViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<Item> _items;

        public Checklist checklist { get; set; }

        public string ChecklistName => checklist.ChecklistName;

        /// <summary>
        /// Built once, on first read, from a copy of checklist.Items (empty if that is null).
        /// Adding or removing here doesn't change checklist.Items, but the Item objects are shared.
        /// </summary>
        public ObservableCollection<Item> Items => _items ?? (_items = new ObservableCollection<Item>(checklist.Items ?? new List<Item>()));

        /// <summary>
        /// The checklist's completed time, MinValue while not completed
        /// </summary>
        public DateTime TimeCompleted
        {
            get { return checklist.Completed; }
            set
            {
                checklist.Completed = value;
                OnPropertyChanged();
                // Each derived property is announced too, or bound views would keep showing the
                // old state.
                OnPropertyChanged(nameof(IsCompleted));
                OnPropertyChanged(nameof(TimeCompletedFormated));
                OnPropertyChanged(nameof(TitleBackgroundColor));
            }
        }

        public bool IsCompleted => checklist.Completed > DateTime.MinValue;

        public string TimeCompletedFormated => FormatTime(checklist.Completed);

        public Color TitleBackgroundColor => CompletedColor(checklist.Completed);

        internal static string FormatTime(DateTime timeCompleted)
        {
            // For example, a completion at 14:05 gives "14:05", and MinValue gives an empty
            // string.
            return timeCompleted > DateTime.MinValue ? timeCompleted.ToString("HH:mm") : "";
        }

        internal static Color CompletedColor(DateTime timeCompleted)
        {
            // Needs a Color resource named AllGoodBackgroundColor in the application's resources,
            // or the lookup or cast throws.
            return timeCompleted > DateTime.MinValue ? (Color)Application.Current.Resources["AllGoodBackgroundColor"] : Color.Transparent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
