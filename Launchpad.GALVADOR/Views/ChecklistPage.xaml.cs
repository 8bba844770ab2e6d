using Launchpad.GALVADOR.ViewModels;
using Launchpad.LIB.Models.Checklists;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launchpad.GALVADOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChecklistPage : ContentPage
    {
        private readonly ChecklistViewModel _checklistViewModel;
        /// <summary>
        /// Set by any item change. It is reported and then reset on each disappearance.
        /// </summary>
        private bool _checklistChanged;
        private Item _swipedItem;

        public ChecklistPage(ref ChecklistViewModel checklistViewModel)
        {
            InitializeComponent();
            _checklistViewModel = checklistViewModel;
            BindingContext = _checklistViewModel;
        }

        /// <summary>
        /// Record what the pilot did with an item. The checklist is completed once every item that is not optional is done or ignored
        /// </summary>
        private void SetItem(Item item, bool completed, bool ignored)
        {
            item.Completed = completed;
            item.Ignored = ignored;
            _checklistChanged = true;

            // Optional items never hold back completion.
            bool allDone = _checklistViewModel.Items.All(i => i.Optional || i.Completed || i.Ignored);
            // Only a change of completeness touches the time, so further edits keep the original
            // completion time.
            if (allDone != _checklistViewModel.IsCompleted)
            {
                _checklistViewModel.TimeCompleted = allDone ? DateTime.UtcNow : DateTime.MinValue;
            }
            listItems.RefreshView();
        }

        #region EventHandlers
        private void checkBoxCompleted_StateChanged(object sender, EventArgs e)
        {
            SfCheckBox checkBox = (SfCheckBox)sender;
            bool isChecked = checkBox.IsChecked == true;

            // Also raised when the item's value is bound to the box, so only a change counts
            if (checkBox.BindingContext is Item item && item.Completed != isChecked)
            {
                SetItem(item, isChecked, false);
            }
        }

        private void listItems_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // Remembered because the ignore tap handler gets no item. It is null if the swiped
            // data is not an Item.
            _swipedItem = e.ItemData as Item;
        }

        private void TapGestureRecognizerIgnore_Tapped(object sender, EventArgs e)
        {
            if (_swipedItem != null)
            {
                // Toggles Ignored and always clears Completed.
                SetItem(_swipedItem, false, !_swipedItem.Ignored);
            }
            listItems.ResetSwipe();
        }
        #endregion

        /// <summary>
        /// Tell the checklist manager the page is closed and whether the checklist changed, so it saves and syncs it
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send<ChecklistPage, bool>(this, "ChecklistClosed", _checklistChanged);
            // Reset so a later disappearance with no edits does not trigger another upload.
            _checklistChanged = false;
        }
    }
}
