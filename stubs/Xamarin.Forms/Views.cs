// Stand-in for Xamarin.Forms (not served here), headless, written for Launchpad GALVADOR: elements, layouts and
// the views the app uses. No renderer: views hold their values, raise their events and keep their children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms;

/// <summary>
/// Headless element tree in which views keep property values, layouts keep children whose Parent
/// the ElementCollection sets, and a non-null Parent hands its binding context down; nothing here
/// lays out, draws or animates.
/// </summary>
public class Element : BindableObject
{
    Element _parent;
    internal Dictionary<string, object> NameScope;
    internal System.Collections.IList Owner;

    public Element Parent
    {
        get => _parent;
        set
        {
            _parent = value;
            if (value != null) InheritContext(value.BindingContext);
        }
    }

    public string StyleId { get; set; }
    public string AutomationId { get; set; }

    // The child elements in visual order.
    public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

    private protected override void PassContextOn()
    {
        foreach (var c in LogicalChildren.ToList()) c?.InheritContext(BindingContext);
    }

    public T FindByName<T>(string name) => NameScope != null && NameScope.TryGetValue(name, out var o) ? (T)o : default;
}

// Keeps its owner as the Parent of the elements it holds.
public class ElementCollection<T> : Collection<T> where T : Element
{
    readonly Element _owner;

    internal ElementCollection(Element owner) => _owner = owner;

    // A view is in one place: added here, it leaves the collection it was in.
    protected override void InsertItem(int index, T item)
    {
        if (item.Owner != this) item.Owner?.Remove(item);
        base.InsertItem(index, item);
        item.Parent = _owner;
        item.Owner = this;
    }

    protected override void SetItem(int index, T item)
    {
        this[index].Parent = null;
        this[index].Owner = null;
        if (item.Owner != this) item.Owner?.Remove(item);
        base.SetItem(index, item);
        item.Parent = _owner;
        item.Owner = this;
    }

    protected override void RemoveItem(int index)
    {
        this[index].Parent = null;
        this[index].Owner = null;
        base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
        foreach (var e in this)
        {
            e.Parent = null;
            e.Owner = null;
        }
        base.ClearItems();
    }
}

public class VisualElement : Element
{
    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Make<Color>(nameof(BackgroundColor));

    public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    public bool IsVisible { get => Get(true); set => Set(value); }
    public bool IsEnabled { get => Get(true); set => Set(value); }
    public double Opacity { get => Get(1.0); set => Set(value); }
    public double WidthRequest { get => Get(-1.0); set => Set(value); }
    public double HeightRequest { get => Get(-1.0); set => Set(value); }
    public double TranslationY { get => Get(0.0); set => Set(value); }
    public ResourceDictionary Resources { get => Get<ResourceDictionary>() ?? (Resources = new ResourceDictionary()); set => Set(value); }
}

public interface IGestureRecognizer
{
}

public class GestureRecognizer : Element, IGestureRecognizer
{
}

public sealed class TapGestureRecognizer : GestureRecognizer
{
    public int NumberOfTapsRequired { get; set; } = 1;

    public event EventHandler Tapped;

    public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
}

public class View : VisualElement
{
    public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
    public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
    public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
    public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
}

public abstract class Layout : View
{
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    public bool IsClippedToBounds { get => Get<bool>(); set => Set(value); }
}

[ContentProperty(nameof(Children))]
public abstract class Layout<T> : Layout where T : View
{
    readonly ElementCollection<T> _children;

    protected Layout() => _children = NewChildren();

    private protected virtual ElementCollection<T> NewChildren() => new(this);

    public IList<T> Children => _children;

    public override IEnumerable<Element> LogicalChildren => _children;
}

public class StackLayout : Layout<View>
{
    public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
    public double Spacing { get => Get(6.0); set => Set(value); }
}

public interface IGridList<T> : IList<T> where T : View
{
    void Add(View view, int left, int top);
}

public sealed class RowDefinition
{
    public GridLength Height { get; set; } = GridLength.Star;
}

public sealed class ColumnDefinition
{
    public GridLength Width { get; set; } = GridLength.Star;
}

public class Grid : Layout<View>
{
    public static readonly BindableProperty RowProperty = BindableProperty.Make<int>("Row");
    public static readonly BindableProperty ColumnProperty = BindableProperty.Make<int>("Column");
    public static readonly BindableProperty RowSpanProperty = BindableProperty.Make<int>("RowSpan", 1);
    public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Make<int>("ColumnSpan", 1);

    sealed class GridChildren : ElementCollection<View>, IGridList<View>
    {
        internal GridChildren(Element owner) : base(owner)
        {
        }

        public void Add(View view, int left, int top)
        {
            SetColumn(view, left);
            SetRow(view, top);
            Add(view);
        }
    }

    private protected override ElementCollection<View> NewChildren() => new GridChildren(this);

    public new IGridList<View> Children => (IGridList<View>)base.Children;
    public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    public double RowSpacing { get => Get(6.0); set => Set(value); }

    public static int GetRow(BindableObject b) => (int)b.GetValue(RowProperty);
    public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
    public static int GetColumn(BindableObject b) => (int)b.GetValue(ColumnProperty);
    public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
    public static int GetRowSpan(BindableObject b) => (int)b.GetValue(RowSpanProperty);
    public static void SetRowSpan(BindableObject b, int value) => b.SetValue(RowSpanProperty, value);
    public static int GetColumnSpan(BindableObject b) => (int)b.GetValue(ColumnSpanProperty);
    public static void SetColumnSpan(BindableObject b, int value) => b.SetValue(ColumnSpanProperty, value);
}

[ContentProperty(nameof(Content))]
public class ContentView : Layout
{
    public View Content
    {
        get => Get<View>();
        set
        {
            var old = Content;
            if (!Set(value)) return;
            if (old != null) old.Parent = null;
            if (value != null) value.Parent = this;
        }
    }

    public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };
}

public class Frame : ContentView
{
    public Color BorderColor { get => Get<Color>(); set => Set(value); }
    public float CornerRadius { get => Get(-1f); set => Set(value); }
    public bool HasShadow { get => Get(true); set => Set(value); }
}

[ContentProperty(nameof(Content))]
public class ScrollView : Layout
{
    public View Content
    {
        get => Get<View>();
        set
        {
            if (Set(value) && value != null) value.Parent = this;
        }
    }

    public ScrollOrientation Orientation { get => Get<ScrollOrientation>(); set => Set(value); }

    public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };
}

[ContentProperty(nameof(Text))]
public class Label : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Make<string>(nameof(Text));
    public static readonly BindableProperty TextColorProperty = BindableProperty.Make<Color>(nameof(TextColor));

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => Get(14.0); set => Set(value); }
    public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
    public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
    public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
    public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
    public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
}

public class Button : View
{
    public string Text { get => Get<string>(); set => Set(value); }
    public Color TextColor { get => Get<Color>(); set => Set(value); }
    public double FontSize { get => Get(14.0); set => Set(value); }
    public int CornerRadius { get => Get(-1); set => Set(value); }
    public ICommand Command { get => Get<ICommand>(); set => Set(value); }

    public event EventHandler Clicked;

    // A finger's tap: nothing happens on a disabled button.
    public void SendClicked()
    {
        if (!IsEnabled) return;
        Clicked?.Invoke(this, EventArgs.Empty);
        Command?.Execute(null);
    }
}

public sealed class TextChangedEventArgs : EventArgs
{
    public TextChangedEventArgs(string oldTextValue, string newTextValue)
    {
        OldTextValue = oldTextValue;
        NewTextValue = newTextValue;
    }

    public string OldTextValue { get; }
    public string NewTextValue { get; }
}

public class InputView : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Make<string>(nameof(Text), null, BindingMode.TwoWay,
        (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
    public bool IsSpellCheckEnabled { get => Get(true); set => Set(value); }
    public double FontSize { get => Get(14.0); set => Set(value); }

    public event EventHandler<TextChangedEventArgs> TextChanged;
}

public class Entry : InputView
{
    public bool IsPassword { get => Get<bool>(); set => Set(value); }
    public ReturnType ReturnType { get => Get<ReturnType>(); set => Set(value); }

    public event EventHandler Completed;

    public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
}

public class Editor : InputView
{
    public EditorAutoSizeOption AutoSize { get => Get<EditorAutoSizeOption>(); set => Set(value); }
}

public abstract class ImageSource : Element
{
    /// <summary>
    /// Every string becomes a FileImageSource here, while Xamarin.Forms turns an absolute non-file
    /// URI string into a UriImageSource.
    /// </summary>
    public static implicit operator ImageSource(string file) => new FileImageSource { File = file };
}

public sealed class FileImageSource : ImageSource
{
    public string File { get; set; }

    public static implicit operator FileImageSource(string file) => new() { File = file };

    public override string ToString() => File;
}

public class Image : View
{
    public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
}

public class BoxView : View
{
}

public class CheckBox : View
{
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Make<bool>(nameof(IsChecked), false, BindingMode.TwoWay);

    public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
}

public class Picker : View
{
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Make<object>(nameof(SelectedItem), null, BindingMode.TwoWay,
        (b, o, n) => ((Picker)b).SelectedIndex = ((Picker)b).IndexOf(n));

    // The display texts; filled from ItemsSource when that is set.
    public IList<string> Items { get; } = new ObservableCollection<string>();

    public IList ItemsSource
    {
        get => Get<IList>();
        set
        {
            if (Set(value)) Fill();
        }
    }

    public BindingBase ItemDisplayBinding
    {
        get => Get<BindingBase>();
        set
        {
            if (Set(value)) Fill();
        }
    }

    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

    public int SelectedIndex
    {
        get => Get(-1);
        set
        {
            var i = Math.Clamp(value, -1, Items.Count - 1);
            if (Set(i)) SelectedItem = i < 0 ? null : ItemsSource != null ? ItemsSource[i] : Items[i];
        }
    }

    int IndexOf(object item) => ItemsSource != null ? ItemsSource.IndexOf(item) : Items.IndexOf(item as string);

    void Fill()
    {
        if (ItemsSource == null) return;
        Items.Clear();
        // Only the dotted Path of a Binding is followed, by reflection; unlike Xamarin.Forms, any
        // converter or string format on ItemDisplayBinding is ignored and other binding types show
        // the item's own ToString.
        var path = (ItemDisplayBinding as Binding)?.Path;
        foreach (var o in ItemsSource)
        {
            object v = o;
            foreach (var p in (path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries)) v = v == null ? null : Reflect.Property(v.GetType(), p)?.GetValue(v);
            Items.Add(v?.ToString());
        }
        SelectedIndex = IndexOf(SelectedItem);
    }
}

public class DatePicker : View
{
    public static readonly BindableProperty DateProperty = BindableProperty.Make<DateTime>(nameof(Date), DateTime.Today, BindingMode.TwoWay);

    public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, Clamp(value.Date)); }

    public DateTime MinimumDate
    {
        get => Get(new DateTime(1900, 1, 1));
        set
        {
            Set(value);
            Date = Date;
        }
    }

    public DateTime MaximumDate
    {
        get => Get(new DateTime(2100, 12, 31));
        set
        {
            Set(value);
            Date = Date;
        }
    }

    public string Format { get => Get("d"); set => Set(value); }

    DateTime Clamp(DateTime d) => d < MinimumDate ? MinimumDate : d > MaximumDate ? MaximumDate : d;
}

public class TimePicker : View
{
    public static readonly BindableProperty TimeProperty = BindableProperty.Make<TimeSpan>(nameof(Time), null, BindingMode.TwoWay);

    public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
    public string Format { get => Get("t"); set => Set(value); }
}

public static class ViewExtensions
{
    /// <summary>
    /// Unlike Xamarin.Forms, nothing is animated: Opacity jumps straight to the target, length is
    /// ignored and the task is already complete when returned.
    /// </summary>
    public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250)
    {
        view.Opacity = opacity;
        return Task.FromResult(true);
    }
}
