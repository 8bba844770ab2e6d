using Launchpad.GALVADOR.ViewModels;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        public ItemDetailPage()
        {
            InitializeComponent();
            // Each page gets its own new view model, which the XAML bindings then read from.
            BindingContext = new ItemDetailViewModel();
        }
    }
}
