// Stand-in for Syncfusion's XForms buttons (SfSwitch, SfCheckBox, SfChipGroup; paid, not served here), written for
// Launchpad GALVADOR: headless, only the members the app uses; setting IsOn/IsChecked and SfChip.SendClicked act as a finger.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// The event data here has no members, unlike Syncfusion's, whose args report the new value; a
    /// handler has to read IsOn from the sender.
    /// </summary>
    public class SwitchStateChangedEventArgs : EventArgs { }

    public class SfSwitch : View
    {
        bool? isOn = false;

        public bool? IsOn
        {
            get => isOn;
            set
            {
                if (isOn != value)
                {
                    isOn = value;
                    OnPropertyChanged();
                    StateChanged?.Invoke(this, new SwitchStateChangedEventArgs());
                }
            }
        }

        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;
    }

    /// <summary>
    /// Empty here, whereas Syncfusion's StateChangedEventArgs carries the checked state; a handler
    /// has to read IsChecked from the sender.
    /// </summary>
    public class StateChangedEventArgs : EventArgs { }

    public class SfCheckBox : View
    {
        bool? isChecked = false;

        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    OnPropertyChanged();
                    StateChanged?.Invoke(this, new StateChangedEventArgs());
                }
            }
        }

        public string Text { get; set; }
        public LineBreakMode LineBreakMode { get; set; }

        public event EventHandler<StateChangedEventArgs> StateChanged;
    }

    public enum SfChipsType
    {
        Choice,
        Filter
    }

    public class SfChip : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }

        // Host and tests: a finger tapping the chip toggles it in its group's SelectedItems (a Choice group keeps one).
        public void SendClicked()
        {
            var group = (SfChipGroup)Parent;
            var selected = group.SelectedItems ?? new List<object>();
            bool on = !selected.Remove(this);
            if (group.Type == SfChipsType.Choice)
            {
                selected.Clear();
            }
            if (on)
            {
                selected.Add(this);
            }
            group.SelectedItems = selected;
        }
    }

    [ContentProperty(nameof(Items))]
    public class SfChipGroup : View
    {
        public SfChipGroup()
        {
            Items = Own.Many<SfChip>(this);
        }

        public ObservableCollection<SfChip> Items { get; }
        public IList<object> SelectedItems { get; set; }
        public SfChipsType Type { get; set; }
        public Color ChipBackgroundColor { get; set; }
        public Color SelectedChipBackgroundColor { get; set; }
        public Color SelectionIndicatorColor { get; set; }
        public Thickness ChipPadding { get; set; }

        public override IEnumerable<Element> LogicalChildren => Items;
    }
}
