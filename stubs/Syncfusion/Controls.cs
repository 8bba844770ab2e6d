// Stand-in for the other Syncfusion Xamarin.Forms controls the app uses (paid, not served here), written for
// Launchpad GALVADOR: headless views holding their values, only the members the app's code and XAML use,
// plus SfPullToRefresh.Pull() for the host and tests. SfPdfViewer opens the document with PdfPig.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using Xamarin.Forms;

namespace Syncfusion
{
    // Keeps a control the Parent of what it holds, so that BindingContext flows on to it.
    static class Own
    {
        internal static T One<T>(Element owner, T child) where T : Element
        {
            if (child != null)
            {
                child.Parent = owner;
            }
            return child;
        }

        internal static ObservableCollection<T> Many<T>(Element owner) where T : Element
        {
            var items = new ObservableCollection<T>();
            items.CollectionChanged += (s, e) =>
            {
                foreach (T child in e.NewItems ?? new T[0])
                {
                    child.Parent = owner;
                }
            };
            return items;
        }

        internal static IEnumerable<Element> List(params Element[] children) => children.Where(c => c != null).ToList();
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // Accepts the call; no key is checked.
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

namespace Syncfusion.XForms.DataForm
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayOptionsAttribute : Attribute
    {
        public int ColumnSpan { get; set; }
    }
}

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType
    {
        SlideOnTop,
        Push
    }

    public class PullingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public double Progress { get; set; }
    }

    [ContentProperty(nameof(PullableContent))]
    public class SfPullToRefresh : View
    {
        View pullableContent;

        public View PullableContent
        {
            get => pullableContent;
            set => pullableContent = Own.One(this, value);
        }

        /// <summary>
        /// Plain properties here that raise no PropertyChanged, so a TwoWay binding never sees the
        /// change Pull makes; in Syncfusion's SfPullToRefresh, IsRefreshing is a bindable property.
        /// </summary>
        public bool IsRefreshing { get; set; }
        public double PullingThreshold { get; set; }
        public double RefreshContentHeight { get; set; }
        public double RefreshContentWidth { get; set; }
        public TransitionType TransitionMode { get; set; }
        public Color ProgressBackgroundColor { get; set; }
        public Color ProgressStrokeColor { get; set; }

        public event EventHandler<PullingEventArgs> Pulling;
        public event EventHandler Refreshing;

        public override IEnumerable<Element> LogicalChildren => Own.List(pullableContent);

        // Host and tests: a finger pulling the content down all the way.
        public void Pull()
        {
            var args = new PullingEventArgs { Progress = 100 };
            Pulling?.Invoke(this, args);
            if (!args.Cancel)
            {
                IsRefreshing = true;
                Refreshing?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace Syncfusion.XForms.TextInputLayout
{
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : View
    {
        View inputView;

        public View InputView
        {
            get => inputView;
            set => inputView = Own.One(this, value);
        }

        public string Hint { get; set; }
        public string HelperText { get; set; }
        public bool EnablePasswordVisibilityToggle { get; set; }

        public override IEnumerable<Element> LogicalChildren => Own.List(inputView);
    }
}

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes
    {
        CircularMaterial,
        Cube,
        HorizontalTwoWay,
        Custom
    }

    public class SfBusyIndicator : View
    {
        public AnimationTypes AnimationType { get; set; }
        public string Title { get; set; }
        public bool IsBusy { get; set; }
    }
}

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView : View
    {
        public DataTemplate ContentTemplate { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public string HeaderTitle { get; set; }
    }

    public class SfPopupLayout : View
    {
        View content;

        public PopupView PopupView { get; } = new PopupView();
        public bool StaysOpen { get; set; }

        // Opening makes the content from PopupView.ContentTemplate; it is the popup's logical child while open.
        public bool IsOpen
        {
            get => content != null;
            set
            {
                content = value ? Own.One(this, (View)PopupView.ContentTemplate?.CreateContent() ?? new ContentView()) : null;
            }
        }

        /// <summary>
        /// isFullScreen is ignored here; Syncfusion's SfPopupLayout shows the popup over the whole
        /// screen when it is true.
        /// </summary>
        public void Show(bool isFullScreen = false)
        {
            IsOpen = true;
        }

        public override IEnumerable<Element> LogicalChildren => Own.List(content);
    }
}

namespace Syncfusion.XForms.Accordion
{
    public enum DynamicSizeMode
    {
        Content
    }

    public enum ExpandMode
    {
        SingleOrNone
    }

    public class SfAccordion : View
    {
        public SfAccordion()
        {
            Items = Own.Many<AccordionItem>(this);
        }

        public ObservableCollection<AccordionItem> Items { get; }
        public DynamicSizeMode DynamicSizeMode { get; set; }
        public ExpandMode ExpandMode { get; set; }

        public override IEnumerable<Element> LogicalChildren => Items;
    }

    public class AccordionItem : View
    {
        View header;
        View content;

        public View Header
        {
            get => header;
            set => header = Own.One(this, value);
        }

        public View Content
        {
            get => content;
            set => content = Own.One(this, value);
        }

        public Color HeaderBackgroundColor { get; set; }
        public Color IconColor { get; set; }

        public override IEnumerable<Element> LogicalChildren => Own.List(header, content);
    }
}

namespace Syncfusion.SfGauge.XForms
{
    public class SfLinearGauge : View
    {
        public SfLinearGauge()
        {
            Scales = Own.Many<LinearScale>(this);
        }

        public ObservableCollection<LinearScale> Scales { get; }

        public override IEnumerable<Element> LogicalChildren => Scales;
    }

    public class LinearScale : Element
    {
        public LinearScale()
        {
            Pointers = Own.Many<BarPointer>(this);
        }

        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; }
        public double Interval { get; set; }
        public ObservableCollection<BarPointer> Pointers { get; }

        public override IEnumerable<Element> LogicalChildren => Pointers;
    }

    public class BarPointer : Element
    {
        public double Value { get; set; }
    }
}
namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : View
    {
        public bool IsToolbarVisible { get; set; }
        public bool IsDocumentLoaded { get; private set; }
        public int PageCount { get; private set; }

        // Opens the stream with PdfPig and keeps its page count; a stream that is no PDF throws.
        public void LoadDocument(Stream stream)
        {
            // Only the page count is read and nothing is drawn, unlike the real viewer, which
            // renders the pages.
            using (PdfDocument document = PdfDocument.Open(stream))
            {
                PageCount = document.NumberOfPages;
            }
            IsDocumentLoaded = true;
        }
    }
}

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer
    {
        SizeToCells
    }

    public enum SelectionMode
    {
        None
    }

    public class GridColumn
    {
        public string HeaderText { get; set; }
        public string MappingName { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class GridTextColumn : GridColumn { }

    public class GridDateTimeColumn : GridColumn
    {
        public string Format { get; set; }
    }

    public class StackedColumn
    {
        public string ChildColumns { get; set; }
        public string Text { get; set; }
        public string MappingName { get; set; }
        public FontAttributes FontAttribute { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class StackedHeaderRow
    {
        public List<StackedColumn> StackedColumns { get; } = new List<StackedColumn>();
    }

    public class SfDataGrid : View
    {
        public object ItemsSource { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public ColumnSizer ColumnSizer { get; set; }
        public double RowHeight { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public List<StackedHeaderRow> StackedHeaderRows { get; } = new List<StackedHeaderRow>();
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
    }
}
