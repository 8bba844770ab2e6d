// Stand-in for Xamarin.Forms (not served here), headless, written for Launchpad GALVADOR: pages, application,
// navigation, alerts, menu items, Shell and data templates. A page gets OnAppearing/OnDisappearing whenever it
// becomes or stops being the page on screen (Application.VisiblePage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms;

public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }
    /// <summary>
    /// Only push and pop are offered here; Xamarin.Forms' INavigation also has modal push and pop,
    /// insert, remove and pop-to-root members, which code built against this stub cannot call.
    /// </summary>
    Task PushAsync(Page page);
    Task<Page> PopAsync();
}

// One stack: its root page and the pages pushed on it.
sealed class PageStack : INavigation
{
    readonly List<Page> _pages = new();

    internal PageStack(Page root)
    {
        _pages.Add(root);
        root.Stack = this;
    }

    internal Page Top => _pages[^1];

    public IReadOnlyList<Page> NavigationStack => _pages.ToList();

    public Task PushAsync(Page page)
    {
        page.Stack = this;
        _pages.Add(page);
        Application.Refresh();
        return Task.CompletedTask;
    }

    public Task<Page> PopAsync()
    {
        if (_pages.Count < 2) return Task.FromResult<Page>(null);
        var page = _pages[^1];
        _pages.RemoveAt(_pages.Count - 1);
        Application.Refresh();
        return Task.FromResult(page);
    }

    internal void PopToRoot() => _pages.RemoveRange(1, _pages.Count - 1);
}

// An alert on screen until the host or a test answers it.
public sealed class Alert
{
    readonly TaskCompletionSource<string> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public static List<Alert> Open { get; } = new();

    public string Title { get; private init; }
    public string Message { get; private init; }
    public string[] Buttons { get; private init; }

    /// <summary>
    /// Xamarin.Forms draws a platform dialog, but in this stub an alert is only added to Open. Its
    /// task stays pending until Answer is called with one of its non-null buttons, matched ignoring
    /// case. Any other text throws ArgumentException and leaves the alert open.
    /// </summary>
    internal static Task<string> Show(string title, string message, params string[] buttons)
    {
        var a = new Alert { Title = title, Message = message, Buttons = buttons.Where(b => b != null).ToArray() };
        lock (Open) Open.Add(a);
        return a._answer.Task;
    }

    public void Answer(string button)
    {
        var b = Buttons.FirstOrDefault(x => string.Equals(x, button, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException($"No button {button}");
        lock (Open) Open.Remove(this);
        _answer.TrySetResult(b);
    }
}

public class Page : VisualElement
{
    PageStack _stack;
    bool _shown;

    internal PageStack Stack
    {
        get => _stack ??= new PageStack(this);
        set => _stack = value;
    }

    public string Title { get => Get<string>(); set => Set(value); }
    public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();
    public INavigation Navigation => Nav;

    internal virtual INavigation Nav => Stack;

    protected virtual void OnAppearing()
    {
    }

    protected virtual void OnDisappearing()
    {
    }

    protected virtual bool OnBackButtonPressed() => false;

    public bool SendBackButtonPressed() => OnBackButtonPressed();

    internal virtual void SendAppearing()
    {
        if (_shown) return;
        _shown = true;
        OnAppearing();
    }

    internal virtual void SendDisappearing()
    {
        if (!_shown) return;
        _shown = false;
        OnDisappearing();
    }

    public Task DisplayAlert(string title, string message, string cancel) => Alert.Show(title, message, cancel);

    public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        => await Alert.Show(title, message, accept, cancel) == accept;
}

[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public View Content
    {
        get => Get<View>();
        set
        {
            if (Set(value) && value != null) value.Parent = this;
        }
    }

    public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };
}

[ContentProperty(nameof(Children))]
public class TabbedPage : Page
{
    bool _shown;

    public TabbedPage() => Children = new ElementCollection<Page>(this);

    public IList<Page> Children { get; }

    public Page CurrentPage
    {
        get => Get<Page>() ?? Children.FirstOrDefault();
        set
        {
            var old = CurrentPage;
            if (!Set(value) || !_shown) return;
            old?.SendDisappearing();
            value?.SendAppearing();
        }
    }

    public override IEnumerable<Element> LogicalChildren => Children;

    internal override void SendAppearing()
    {
        _shown = true;
        base.SendAppearing();
        CurrentPage?.SendAppearing();
    }

    internal override void SendDisappearing()
    {
        _shown = false;
        CurrentPage?.SendDisappearing();
        base.SendDisappearing();
    }
}

public class Application : Element
{
    bool _started;
    Page _shown;

    public Application() => Current = this;

    public static Application Current { get; set; }

    public ResourceDictionary Resources { get; set; } = new();

    public Page MainPage
    {
        get => Get<Page>();
        set
        {
            if (Set(value) && value != null) value.Parent = this;
            Show();
        }
    }

    public override IEnumerable<Element> LogicalChildren => MainPage == null ? Enumerable.Empty<Element>() : new[] { MainPage };

    // The page on screen: Shell → top of the current ShellContent's stack; else the top of MainPage's stack.
    public Page VisiblePage => MainPage is Shell s ? s.VisiblePage : MainPage?.Stack.Top;

    protected virtual void OnStart()
    {
    }

    protected virtual void OnSleep()
    {
    }

    protected virtual void OnResume()
    {
    }

    public void SendStart()
    {
        OnStart();
        _started = true;
        Show();
    }

    public void SendSleep() => OnSleep();

    public void SendResume() => OnResume();

    public bool SendBackButtonPressed()
    {
        var page = VisiblePage;
        if (page == null) return false;
        if (page.SendBackButtonPressed()) return true;
        if (page.Stack.NavigationStack.Count < 2) return false;
        page.Stack.PopAsync();
        return true;
    }

    internal static void Refresh() => Current?.Show();

    void Show()
    {
        if (!_started) return;
        var page = VisiblePage;
        if (page == _shown) return;
        var old = _shown;
        _shown = page;
        old?.SendDisappearing();
        page?.SendAppearing();
    }
}

/// <summary>
/// Activate in this stub only raises Clicked. Xamarin.Forms' MenuItem also has a Command, which has
/// no counterpart here.
/// </summary>
public class MenuItem : Element
{
    public string Text { get => Get<string>(); set => Set(value); }
    public bool IsEnabled { get => Get(true); set => Set(value); }
    public ImageSource Icon { get => Get<ImageSource>(); set => Set(value); }
    public ImageSource IconImageSource { get => Get<ImageSource>(); set => Set(value); }
    public string StyleClass { get => Get<string>(); set => Set(value); }

    public event EventHandler Clicked;

    // A finger's tap: nothing happens on a disabled item.
    public void Activate()
    {
        if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty);
    }
}

public class ToolbarItem : MenuItem
{
}

public class DataTemplate
{
    readonly Func<object> _create;

    public DataTemplate(Type type) : this(() => Activator.CreateInstance(type))
    {
    }

    public DataTemplate(Func<object> loadTemplate) => _create = loadTemplate;

    internal DataTemplate(Xaml.XamlTemplate xaml) : this(xaml.Create)
    {
    }

    // New content on each call.
    public object CreateContent() => _create?.Invoke();
}

public static class Routing
{
    internal static readonly Dictionary<string, Type> Routes = new();

    public static void RegisterRoute(string route, Type type)
    {
        lock (Routes) Routes[route] = type;
    }
}

public enum FlyoutDisplayOptions
{
    AsSingleItem, AsMultipleItems
}

public enum PresentationMode
{
    Animated = 2, ModalAnimated = 6
}

// Element that takes the XAML children it is given (Shell wraps contents into sections and items).
interface IAddChild
{
    void AddChild(object child);
}

public abstract class BaseShellItem : Element
{
    public string Title { get => Get<string>(); set => Set(value); }
    public string Route { get => Get<string>(); set => Set(value); }
    public ImageSource Icon { get => Get<ImageSource>(); set => Set(value); }
}

[ContentProperty(nameof(Items))]
public class ShellItem : BaseShellItem, IAddChild
{
    public ShellItem() => Items = new ElementCollection<ShellSection>(this);

    public IList<ShellSection> Items { get; }
    public ShellSection CurrentItem { get => Get<ShellSection>() ?? Items.FirstOrDefault(); set => Set(value); }
    public FlyoutDisplayOptions FlyoutDisplayOptions { get => Get<FlyoutDisplayOptions>(); set => Set(value); }

    public override IEnumerable<Element> LogicalChildren => Items;

    void IAddChild.AddChild(object child) => Items.Add(child as ShellSection ?? ShellSection.Wrap((ShellContent)child));
}

public class FlyoutItem : ShellItem
{
}

public class TabBar : ShellItem
{
}

[ContentProperty(nameof(Items))]
public class ShellSection : BaseShellItem
{
    public ShellSection() => Items = new ElementCollection<ShellContent>(this);

    public IList<ShellContent> Items { get; }
    public ShellContent CurrentItem { get => Get<ShellContent>() ?? Items.FirstOrDefault(); set => Set(value); }

    public override IEnumerable<Element> LogicalChildren => Items;

    internal static ShellSection Wrap(ShellContent content)
    {
        var s = new ShellSection { Route = content.Route };
        s.Items.Add(content);
        return s;
    }
}

public class Tab : ShellSection
{
}

public class ShellContent : BaseShellItem
{
    public DataTemplate ContentTemplate { get; set; }

    // The page, created once from ContentTemplate when first needed.
    public Page Content
    {
        get
        {
            var page = Get<Page>();
            if (page == null && ContentTemplate != null) Content = page = (Page)ContentTemplate.CreateContent();
            return page;
        }
        set
        {
            if (Set(value) && value != null) value.Parent = this;
        }
    }

    public override IEnumerable<Element> LogicalChildren => Get<Page>() is Page p ? new[] { p } : Enumerable.Empty<Element>();
}

[ContentProperty(nameof(Items))]
public class Shell : Page, IAddChild
{
    /// <summary>
    /// This value can be stored and read, but GoToAsync in this stub never reads it. Every
    /// registered route is pushed onto the visible stack as an ordinary push, while Xamarin.Forms
    /// would present a route marked modal as a modal page.
    /// </summary>
    public static readonly BindableProperty PresentationModeProperty = BindableProperty.Make<PresentationMode>("PresentationMode", PresentationMode.Animated);

    public Shell() => Items = new ElementCollection<ShellItem>(this);

    public static Shell Current => Application.Current?.MainPage as Shell;

    public static PresentationMode GetPresentationMode(BindableObject b) => (PresentationMode)b.GetValue(PresentationModeProperty);
    public static void SetPresentationMode(BindableObject b, PresentationMode value) => b.SetValue(PresentationModeProperty, value);

    public IList<ShellItem> Items { get; }
    public IList<MenuItem> MenuItems { get; } = new List<MenuItem>();
    public bool FlyoutIsPresented { get => Get<bool>(); set => Set(value); }
    public Color FlyoutBackgroundColor { get => Get<Color>(); set => Set(value); }
    public DataTemplate FlyoutHeaderTemplate { get => Get<DataTemplate>(); set => Set(value); }

    public ShellItem CurrentItem
    {
        get => Get<ShellItem>() ?? Items.FirstOrDefault();
        set
        {
            Set(value);
            Application.Refresh();
        }
    }

    public override IEnumerable<Element> LogicalChildren => Items;

    internal override INavigation Nav => VisiblePage?.Stack ?? base.Nav;

    internal Page VisiblePage => CurrentItem?.CurrentItem?.CurrentItem?.Content?.Stack.Top;

    void IAddChild.AddChild(object child)
    {
        if (child is MenuItem m)
        {
            MenuItems.Add(m);
            m.Parent = this;
        }
        else if (child is ShellItem i) Items.Add(i);
        else
        {
            var item = new ShellItem();
            ((IAddChild)item).AddChild(child);
            Items.Add(item);
        }
    }

    IEnumerable<BaseShellItem> All => Items.SelectMany(i => new BaseShellItem[] { i }.Concat(i.Items.SelectMany(s => new BaseShellItem[] { s }.Concat(s.Items))));

    void Show(BaseShellItem target, bool toRoot)
    {
        var content = target as ShellContent ?? (target as ShellSection)?.CurrentItem ?? ((ShellItem)target).CurrentItem?.CurrentItem;
        var section = (ShellSection)content.Parent;
        var item = (ShellItem)section.Parent;
        if (toRoot) content.Content?.Stack.PopToRoot();
        section.CurrentItem = content;
        item.CurrentItem = section;
        CurrentItem = item;
    }

    // "//R", "///R" (R = route of an item, section or content, more segments narrow it or push registered
    // routes), "R" (a registered route, pushed), "..".
    public Task GoToAsync(string state)
    {
        // Query strings are not parsed here, unlike in Xamarin.Forms. A segment such as
        // "page?id=1" is looked up whole, so it finds no registered route and throws.
        var segments = state.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var i = 0;
        if (state.StartsWith("//"))
        {
            BaseShellItem at = null;
            for (; i < segments.Length; i++)
            {
                var scope = at == null ? All : at is ShellContent ? Enumerable.Empty<BaseShellItem>() : at.LogicalChildren.OfType<BaseShellItem>()
                    .SelectMany(c => c is ShellSection s ? new BaseShellItem[] { s }.Concat(s.Items) : new[] { c });
                var hit = scope.FirstOrDefault(e => e.Route == segments[i]);
                if (hit == null) break;
                at = hit;
            }
            Show(at ?? throw new ArgumentException($"No route {state}"), true);
        }
        var stack = VisiblePage?.Stack;
        for (; i < segments.Length; i++)
        {
            if (segments[i] == "..")
            {
                stack.PopAsync();
                continue;
            }
            Type type;
            lock (Routing.Routes) Routing.Routes.TryGetValue(segments[i], out type);
            stack.PushAsync((Page)Activator.CreateInstance(type ?? throw new ArgumentException($"No route {segments[i]}")));
        }
        return Task.CompletedTask;
    }

    // For the host's "go": a tab of the TabbedPage on screen, a content, tab or item by title or route; a menu
    // item by text is activated.
    public bool GoToTitle(string title)
    {
        if (VisiblePage is TabbedPage tabs && tabs.Children.FirstOrDefault(c => c.Title == title) is Page tab)
        {
            tabs.CurrentPage = tab;
            return true;
        }
        var all = All.OfType<ShellContent>().Concat<BaseShellItem>(All.OfType<ShellSection>()).Concat(All.OfType<ShellItem>()).ToList();
        var hit = all.FirstOrDefault(e => e.Title == title) ?? all.FirstOrDefault(e => e.Route == title);
        if (hit != null)
        {
            Show(hit, false);
            FlyoutIsPresented = false;
            return true;
        }
        var menu = MenuItems.FirstOrDefault(m => m.Text == title);
        menu?.Activate();
        return menu != null;
    }
}
