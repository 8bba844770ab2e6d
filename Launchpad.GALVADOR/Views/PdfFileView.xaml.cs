/*
 * Content view that exposes a read-only flag for whether a PDF is loaded, starting false.
 */
namespace Launchpad.GALVADOR.Views
{
    using Launchpad.GALVADOR.Code;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfFileView : ContentView
    {
        private bool _pdfLoaded;
        /// <summary>
        /// Read-only access to _pdfLoaded, which the constructor sets to false.
        /// </summary>
        public bool PdfLoaded
        {
            get
            {
                return _pdfLoaded;
            }
        }

        public PdfFileView()
        {
            InitializeComponent();
            _pdfLoaded = false;
        }

    }
}
