using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Launchpad.GALVADOR.Models;
using Launchpad.GALVADOR.ViewModels;

namespace Launchpad.GALVADOR.Views
{
    public partial class NewItemPage : ContentPage
    {
        public Item Item {get;set;}

        public NewItemPage()
        {
            InitializeComponent();
            // XAML bindings on this page resolve against a new view model per instance.
            BindingContext = new NewItemViewModel();
        }
    }
}
