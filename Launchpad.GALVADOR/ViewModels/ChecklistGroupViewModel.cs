using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Launchpad.LIB.Models.Checklists;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.ViewModels
{
    /// <summary>
    /// A checklist group as its accordion item shows it
    /// </summary>
    public class ChecklistGroupViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// MinValue means the group is not completed.
        /// </summary>
        private DateTime _timeCompleted = DateTime.MinValue;

        public Group checklistGroup { get; set; }

        public string GroupName => checklistGroup.ChecklistGroup;

        /// <summary>
        /// Time the last checklist of the group was completed, MinValue while any is open
        /// </summary>
        public DateTime TimeCompleted
        {
            get { return _timeCompleted; }
            // The formatted time and the colour are derived from this value, so their bindings are
            // told as well.
            set
            {
                _timeCompleted = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(TimeCompletedFormated));
                OnPropertyChanged(nameof(TitleBackgroundColor));
            }
        }

        /// <summary>
        /// Uses the same formatting and colour as ChecklistViewModel, so group and checklist
        /// headers match.
        /// </summary>
        public string TimeCompletedFormated => ChecklistViewModel.FormatTime(TimeCompleted);

        public Color TitleBackgroundColor => ChecklistViewModel.CompletedColor(TimeCompleted);

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
