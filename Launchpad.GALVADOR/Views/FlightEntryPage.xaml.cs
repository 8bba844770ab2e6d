/*
 * Edits one flight record of a mission in place. The constructor copies the flight's block times,
 * start and end charge, battery-cycle flag, chosen battery and text notes into the page's
 * controls. The save handler reads the controls back into the same FlightFolioModel object, sends
 * it with the "FlightEdited" message and leaves the page. The defects editor's text decides
 * whether the rectified editor can be used.
 */
using Launchpad.GALVADOR.Code;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Exchange;
using Syncfusion.XForms.DataForm;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launchpad.GALVADOR.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlightEntryPage : ContentPage
	{
        /// <summary>
        /// Carries data-form annotations for a flight entry: labels, time display, percent
        /// formatting, and rules that each charge lies between 0.001 and 100 (so 0 is rejected) and
        /// that a battery name is entered.
        /// </summary>
        public class FlightEntry
        {
            [Display(Name = "Take off UTC")]
            [DataType(DataType.Time)]
            public TimeSpan OffBlocks { get; set; }
            [Display(Name = "Landing UTC")]
            [DataType(DataType.Time)]
            public TimeSpan OnBlocks { get; set; }
            [DisplayFormat(DataFormatString = "{0:P}")]
            [Display(Name = "Start charge")]
            [Range(0.001, 100, ErrorMessage = "Percentage must be above 0, maximum 100")]
            public double BatteryStart { get; set; }
            [DisplayFormat(DataFormatString = "{0:P}")]
            [Display(Name = "End charge")]
            [Range(0.001, 100, ErrorMessage = "Percentage must be above 0, maximum 100")]
            public double BatteryEnd { get; set; }
            [DisplayOptions(ColumnSpan = 2)]
            [Display(Name = "Battery")]
            [Required(AllowEmptyStrings = false, ErrorMessage = "Required")]
            public string Battery { get; set; } = "";
        }

        /// <summary>
        /// Both references are kept so the save handler can write into the caller's flight object
        /// instead of a copy made here.
        /// </summary>
        private MissionDetailExchange _mission;
        private FlightFolioModel _selectedFlight;

        public FlightEntryPage (MissionDetailExchange mission, FlightFolioModel selectedFlight)
		{
			InitializeComponent ();
            try
            {
                _mission = mission;
                _selectedFlight = selectedFlight;
                // The take-off date is limited to the mission's start day or the day after it.
                this.datepickerOff.MinimumDate = mission.MissionStart.Date;
                this.datepickerOff.MaximumDate = this.datepickerOff.MinimumDate.AddDays(1);
                this.datepickerOff.Date = _selectedFlight.OffBlocks.Date;
                this.timepickerOff.Time = _selectedFlight.OffBlocks.TimeOfDay;
                this.timepickerOn.Time = _selectedFlight.OnBlocks.TimeOfDay;

                // Fills each charge picker with the strings "0" to "100", 101 entries in all, in
                // the same order.
                for (int i = 0; i <= 100; i++)
                {
                    pickerStartBat.Items.Add(i.ToString());
                    pickerEndBat.Items.Add(i.ToString());
                }
                // Selection matches by text, so a stored charge of 42 selects the "42" entry; only
                // whole values from 0 to 100 have a matching entry.
                pickerStartBat.SelectedItem = _selectedFlight.BatteryStart.ToString();
                pickerEndBat.SelectedItem = _selectedFlight.BatteryEnd.ToString();

                cbxBatteryCycle.IsChecked = _selectedFlight.BatteryCycle;

                pickerBattery.ItemsSource = mission.ListOfBattery;
                pickerBattery.ItemDisplayBinding = new Binding(nameof(BatteryModel.AssetNumber));
                // Find returns null when no battery has the flight's id, leaving the picker empty;
                // saving then keeps the old battery fields.
                pickerBattery.SelectedItem = mission.ListOfBattery.Find(e => e.IdBatteries == _selectedFlight.IdBattery);

                this.editorRemarks.Text = _selectedFlight.Remarks;
                this.editorDefects.Text = _selectedFlight.Defects;
                this.editorRectified.Text = _selectedFlight.Rectified;
                // Rectification text can be entered only while some defect text exists; the
                // TextChanged handler applies the same rule on each edit.
                this.editorRectified.IsEnabled = this.editorDefects.Text.Length > 0;
            }
            catch (Exception ex)
            {
                // Any failure while filling the controls is appended to log.txt under a UTC
                // timestamp header, and the page opens with the controls set before the failure.
                FileIO.WriteTextToFile(
                    @"",
                    "log.txt",
                    string.Format("--- {0}{1}{2}",
                        DateTime.UtcNow.ToString(@"yyyy-MM-dd HH.mm.ss"),
                        Environment.NewLine,
                        ex.ToString()
                        ),
                    true);
            }

        }

        /// <summary>
        /// Saves the selected flight
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // Both times use the take-off date; a landing time earlier than take-off means the
            // flight crossed midnight.
            DateTime offBlocks = this.datepickerOff.Date + this.timepickerOff.Time;
            DateTime onBlocks = this.datepickerOff.Date + this.timepickerOn.Time;

            // For example, take-off at 23:30 and landing at 00:45 gives a landing on the next day,
            // a 1 h 15 min flight.
            if (onBlocks < offBlocks)
                onBlocks = onBlocks.AddDays(1);

            // With no battery selected, the asset number and id keep their previous values.
            _selectedFlight.BattAssetNumber = pickerBattery.SelectedItem != null ? ((BatteryModel)pickerBattery.SelectedItem).AssetNumber : _selectedFlight.BattAssetNumber;
            _selectedFlight.IdBattery = (pickerBattery.SelectedItem != null ? (int)((BatteryModel)pickerBattery.SelectedItem).IdBatteries : _selectedFlight.IdBattery);
            // The selected text is parsed back into the charge, so a charge must be selected in
            // both pickers.
            _selectedFlight.BatteryStart = Double.Parse(pickerStartBat.SelectedItem.ToString());
            _selectedFlight.BatteryEnd = Double.Parse(pickerEndBat.SelectedItem.ToString());

            _selectedFlight.BatteryCycle = cbxBatteryCycle.IsChecked.Value;
            _selectedFlight.OffBlocks = offBlocks;
            _selectedFlight.OnBlocks = onBlocks;

            _selectedFlight.Remarks = this.editorRemarks.Text;
            _selectedFlight.Defects = this.editorDefects.Text;
            _selectedFlight.Rectified = this.editorRectified.Text;

            // Subscribers get the same object that was just updated. The message is sent before
            // the page is removed from the navigation stack.
            MessagingCenter.Send<FlightEntryPage, FlightFolioModel>(this, "FlightEdited", _selectedFlight);
            Navigation.PopAsync();
        }

        private void editorDefects_TextChanged(object sender, TextChangedEventArgs e)
        {
            editorRectified.IsEnabled = editorDefects.Text.Length > 0;
        }

        private void pickerBattery_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
    }
}
