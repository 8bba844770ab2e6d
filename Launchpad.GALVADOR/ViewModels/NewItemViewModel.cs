/*
 * Gathers a new item's text and description through bound properties. Save builds an Item with a
 * fresh GUID as its Id, awaits its addition to the IDataStore<Item> that DependencyService
 * supplies, then pops the current Shell page. Cancel only pops the page.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Launchpad.GALVADOR.Models;
using Launchpad.GALVADOR.Services;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.ViewModels
{
    /// <summary>
    /// New item entry for NewItemPage: Save adds it to the data store, both buttons close the page
    /// </summary>
    public class NewItemViewModel : INotifyPropertyChanged
    {
        private string _text;
        private string _description;

        public NewItemViewModel()
        {
            SaveCommand = new Command(OnSave);
            CancelCommand = new Command(OnCancel);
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

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        /// <summary>
        /// This is async void so it fits Command's Action, which means the command can't await an
        /// exception thrown here.
        /// </summary>
        private async void OnCancel()
        {
            await Shell.Current.Navigation.PopAsync();
        }

        private async void OnSave()
        {
            // Text and Description go in as they are, null or empty included; nothing checks them.
            Item newItem = new Item()
            {
                Id = Guid.NewGuid().ToString(),
                Text = Text,
                Description = Description
            };

            await DependencyService.Get<IDataStore<Item>>().AddItemAsync(newItem);
            // The page is popped only after the add completes, so a failing store leaves it open.
            await Shell.Current.Navigation.PopAsync();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
