// Stand-in for Xamarin.Forms (not served here), headless, written for Launchpad GALVADOR: bindable objects,
// bindings, values (Color, Thickness, ...), the main loop, messaging and dependency services.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;

namespace Xamarin.Forms;

public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

/// <summary>
/// Only three modes here; Xamarin.Forms also has OneWayToSource and OneTime.
/// </summary>
public enum BindingMode
{
    Default, TwoWay, OneWay
}

public sealed class BindableProperty
{
    public string PropertyName { get; private init; }
    public Type ReturnType { get; private init; }
    public Type DeclaringType { get; private init; }
    public object DefaultValue { get; private init; }
    public BindingMode DefaultBindingMode { get; private init; }
    internal BindingPropertyChangedDelegate Changed;

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
    {
        return new BindableProperty
        {
            PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, Changed = propertyChanged,
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode
        };
    }

    internal static BindableProperty Make<T>(string name, object def = null, BindingMode mode = BindingMode.OneWay, BindingPropertyChangedDelegate changed = null)
        => Create(name, typeof(T), null, def, mode, changed);
}

public class BindableObject : INotifyPropertyChanged
{
    readonly Dictionary<BindableProperty, object> _values = new();
    readonly Dictionary<string, object> _clr = new();
    readonly Dictionary<string, BindingExpression> _bindings = new();
    object _context;
    bool _contextSet;

    public event PropertyChangedEventHandler PropertyChanged;

    public object BindingContext
    {
        get => _context;
        set
        {
            _contextSet = true;
            SetContext(value);
        }
    }

    internal void InheritContext(object context)
    {
        if (!_contextSet) SetContext(context);
    }

    void SetContext(object context)
    {
        if (ReferenceEquals(context, _context)) return;
        _context = context;
        foreach (var b in _bindings.Values.ToList()) b.Apply();
        PassContextOn();
        OnBindingContextChanged();
        OnPropertyChanged(nameof(BindingContext));
    }

    private protected virtual void PassContextOn()
    {
    }

    protected virtual void OnBindingContextChanged()
    {
    }

    public object GetValue(BindableProperty property) => _values.TryGetValue(property, out var v) ? v : property.DefaultValue;

    public void SetValue(BindableProperty property, object value)
    {
        var old = GetValue(property);
        _values[property] = value;
        if (Equals(old, value)) return;
        property.Changed?.Invoke(this, old, value);
        OnPropertyChanged(property.PropertyName);
    }

    private protected T Get<T>(T def = default, [CallerMemberName] string name = null) => _clr.TryGetValue(name, out var v) ? (T)v : def;

    private protected bool Set<T>(T value, [CallerMemberName] string name = null)
    {
        if (_clr.TryGetValue(name, out var old) && Equals(old, value)) return false;
        _clr[name] = value;
        OnPropertyChanged(name);
        return true;
    }

    public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBinding(targetProperty.PropertyName, binding);

    // Binds a CLR property (raising PropertyChanged) or a BindableProperty by its name.
    internal void SetBinding(string property, BindingBase binding)
    {
        if (_bindings.Remove(property, out var old)) old.Detach();
        var e = new BindingExpression(this, property, (Binding)binding);
        _bindings[property] = e;
        e.Apply();
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        if (propertyName != null && _bindings.TryGetValue(propertyName, out var b)) b.TargetChanged();
    }
}

public static class BindableObjectExtensions
{
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path) => self.SetBinding(targetProperty, new Binding(path));
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string StringFormat { get; set; }
}

public sealed class Binding : BindingBase
{
    public Binding()
    {
    }

    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
    {
        Path = path;
        Mode = mode;
        Converter = converter;
        ConverterParameter = converterParameter;
        StringFormat = stringFormat;
        Source = source;
    }

    public string Path { get; set; }
    public IValueConverter Converter { get; set; }
    public object ConverterParameter { get; set; }
    public object Source { get; set; }
}

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

// A live binding: source path (INotifyPropertyChanged at each step) to a target property; TwoWay writes back.
sealed class BindingExpression
{
    readonly BindableObject _target;
    readonly Binding _binding;
    readonly PropertyInfo _property;
    readonly BindableProperty _bindable;
    readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> _subscriptions = new();
    bool _busy;

    internal BindingExpression(BindableObject target, string property, Binding binding)
    {
        _target = target;
        _binding = binding;
        _property = Reflect.Property(target.GetType(), property);
        _bindable = target.GetType().GetField(property + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
        if (_property == null && _bindable == null) throw new ArgumentException($"No property {property} on {target.GetType()}");
    }

    Type TargetType => _property?.PropertyType ?? _bindable.ReturnType;

    BindingMode Mode => _binding.Mode != BindingMode.Default ? _binding.Mode : _bindable?.DefaultBindingMode ?? BindingMode.OneWay;

    internal void Detach()
    {
        foreach (var (source, handler) in _subscriptions) source.PropertyChanged -= handler;
        _subscriptions.Clear();
    }

    // Walks the path; false when the source or a step is missing (the target is then left alone).
    bool Resolve(bool subscribe, out object owner, out PropertyInfo last, out object value)
    {
        owner = null;
        last = null;
        value = _binding.Source ?? _target.BindingContext;
        if (value == null) return false;
        var parts = (_binding.Path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var part in parts)
        {
            if (value == null) return false;
            if (subscribe && value is INotifyPropertyChanged npc)
            {
                PropertyChangedEventHandler h = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part) Apply();
                };
                npc.PropertyChanged += h;
                _subscriptions.Add((npc, h));
            }
            owner = value;
            last = Reflect.Property(value.GetType(), part);
            if (last == null) return false;
            value = last.GetValue(value);
        }
        return true;
    }

    internal void Apply()
    {
        Detach();
        if (!Resolve(true, out _, out _, out var value)) return;
        if (_binding.Converter != null) value = _binding.Converter.Convert(value, TargetType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
        if (_binding.StringFormat != null) value = string.Format(_binding.StringFormat, value);
        if (!Reflect.TryCoerce(value, TargetType, out value)) return;
        _busy = true;
        try
        {
            if (_property?.CanWrite == true) _property.SetValue(_target, value);
            else _target.SetValue(_bindable, value);
        }
        finally
        {
            _busy = false;
        }
    }

    internal void TargetChanged()
    {
        if (_busy || Mode != BindingMode.TwoWay) return;
        if (!Resolve(false, out var owner, out var last, out _) || last == null || !last.CanWrite) return;
        var value = _property != null ? _property.GetValue(_target) : _target.GetValue(_bindable);
        if (_binding.Converter != null) value = _binding.Converter.ConvertBack(value, last.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
        if (!Reflect.TryCoerce(value, last.PropertyType, out value)) return;
        _busy = true;
        try
        {
            last.SetValue(owner, value);
        }
        finally
        {
            _busy = false;
        }
    }
}

static class Reflect
{
    // Most derived public instance property of that name (a `new` property hides the base one).
    internal static PropertyInfo Property(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (p != null && p.GetIndexParameters().Length == 0) return p;
        }
        return null;
    }

    internal static bool TryCoerce(object value, Type type, out object result)
    {
        result = value;
        var inner = Nullable.GetUnderlyingType(type) ?? type;
        if (value == null)
        {
            if (type.IsValueType && inner == type) result = Activator.CreateInstance(type);
            return true;
        }
        if (type.IsInstanceOfType(value)) return true;
        if (inner == typeof(string))
        {
            result = value.ToString();
            return true;
        }
        try
        {
            var op = inner.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == inner && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (op != null) result = op.Invoke(null, new[] { value });
            else if (inner.IsEnum && value is string s) result = Enum.Parse(inner, s, true);
            else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(inner)) result = System.Convert.ChangeType(value, inner, CultureInfo.InvariantCulture);
            else return false;
            return true;
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            return false;
        }
    }
}

public static class MainLoop
{
    static readonly Queue<Action> Queue = new();
    static readonly AutoResetEvent Signal = new(false);
    static Thread _thread;

    sealed class Context : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _thread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            MainLoop.Post(() =>
            {
                try
                {
                    d(state);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public static void Install()
    {
        _thread = Thread.CurrentThread;
        SynchronizationContext.SetSynchronizationContext(new Context());
    }

    public static void Post(Action action)
    {
        lock (Queue) Queue.Enqueue(action);
        Signal.Set();
    }

    public static void RunPending()
    {
        int n;
        lock (Queue) n = Queue.Count;
        while (n-- > 0)
        {
            Action a;
            lock (Queue)
            {
                if (Queue.Count == 0) return;
                a = Queue.Dequeue();
            }
            a();
        }
    }

    public static bool RunUntil(Func<bool> done, TimeSpan timeout)
    {
        var end = DateTime.UtcNow + timeout;
        while (true)
        {
            RunPending();
            if (done()) return true;
            var left = end - DateTime.UtcNow;
            if (left <= TimeSpan.Zero) return done();
            Signal.WaitOne(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
        }
    }
}

public enum NamedSize
{
    Default, Small, Medium, Body, Subtitle, Caption
}

public static class Device
{
    public const string iOS = "iOS";
    public const string Android = "Android";
    public const string UWP = "UWP";

    /// <summary>
    /// Fixed to Android here; Xamarin.Forms reports the platform the app actually runs on.
    /// </summary>
    public static string RuntimePlatform => Android;

    public static void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

    /// <summary>
    /// Fixed sizes here, with targetElementType ignored; Xamarin.Forms gets these sizes from the
    /// platform.
    /// </summary>
    public static double GetNamedSize(NamedSize size, Type targetElementType) => size switch
    {
        NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Body => 16, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14
    };
}

public readonly record struct Color(double R, double G, double B, double A = 1)
{
    public static Color Accent { get; } = FromHex("#2196F3");
    public static Color Transparent { get; } = new(1, 1, 1, 0);
    public static Color White { get; } = FromHex("#FFFFFF");
    public static Color Black { get; } = FromHex("#000000");
    public static Color Red { get; } = FromHex("#FF0000");
    public static Color Green { get; } = FromHex("#008000");
    public static Color Orange { get; } = FromHex("#FFA500");
    public static Color RoyalBlue { get; } = FromHex("#4169E1");
    public static Color DimGray { get; } = FromHex("#696969");
    public static Color LightGray { get; } = FromHex("#D3D3D3");
    public static Color MediumSeaGreen { get; } = FromHex("#3CB371");

    public static Color FromRgb(int r, int g, int b) => new(r / 255.0, g / 255.0, b / 255.0);

    // #RGB, #RRGGBB or #AARRGGBB
    public static Color FromHex(string hex)
    {
        var h = hex.TrimStart('#');
        if (h.Length == 3) h = string.Concat(h.Select(c => $"{c}{c}"));
        var v = uint.Parse(h, NumberStyles.HexNumber);
        if (h.Length == 6) v |= 0xFF000000;
        return new((v >> 16 & 255) / 255.0, (v >> 8 & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0);
    }
}

public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
{
    public Thickness(double uniform) : this(uniform, uniform, uniform, uniform)
    {
    }

    public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical)
    {
    }
}

public enum GridUnitType
{
    Absolute, Star, Auto
}

public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
{
    public GridLength(double value) : this(value, GridUnitType.Absolute)
    {
    }

    public static GridLength Auto { get; } = new(1, GridUnitType.Auto);
    public static GridLength Star { get; } = new(1, GridUnitType.Star);
}

public enum LayoutAlignment
{
    Start, Center, End, Fill
}

public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
{
    public static LayoutOptions Start { get; } = new(LayoutAlignment.Start, false);
    public static LayoutOptions Center { get; } = new(LayoutAlignment.Center, false);
    public static LayoutOptions End { get; } = new(LayoutAlignment.End, false);
    public static LayoutOptions Fill { get; } = new(LayoutAlignment.Fill, false);
    public static LayoutOptions StartAndExpand { get; } = new(LayoutAlignment.Start, true);
    public static LayoutOptions CenterAndExpand { get; } = new(LayoutAlignment.Center, true);
    public static LayoutOptions EndAndExpand { get; } = new(LayoutAlignment.End, true);
    public static LayoutOptions FillAndExpand { get; } = new(LayoutAlignment.Fill, true);
}

public enum TextAlignment
{
    Start, Center, End
}

/// <summary>
/// Xamarin.Forms also has Italic = 2, which this stub lacks.
/// </summary>
[Flags]
public enum FontAttributes
{
    None = 0, Bold = 1
}

public enum LineBreakMode
{
    NoWrap, WordWrap, TailTruncation
}

public enum StackOrientation
{
    Vertical, Horizontal
}

public enum ScrollOrientation
{
    Vertical, Horizontal
}

public enum ReturnType
{
    Default, Next
}

public enum EditorAutoSizeOption
{
    Disabled, TextChanges
}

public sealed class Keyboard
{
    readonly string _name;

    Keyboard(string name) => _name = name;

    public static Keyboard Default { get; } = new("Default");
    public static Keyboard Email { get; } = new("Email");

    public override string ToString() => _name;
}

/// <summary>
/// CanExecute is always true and CanExecuteChanged never fires here; Xamarin.Forms' Command can
/// also take a canExecute function and raises the event from ChangeCanExecute.
/// </summary>
public sealed class Command : ICommand
{
    readonly Action _execute;

    public Command(Action execute) => _execute = execute;

    public event EventHandler CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter) => _execute();
}

// Subscribers are held weakly, as on the phone (so is a callback whose target is the subscriber).
public static class MessagingCenter
{
    sealed record Subscription(WeakReference Subscriber, string Message, Type Sender, Type Args, Action<object, object> Callback);

    static readonly List<Subscription> Subscriptions = new();

    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        => Add(subscriber, message, typeof(TSender), null, callback, source);

    public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        => Add(subscriber, message, typeof(TSender), typeof(TArgs), callback, source);

    static void Add(object subscriber, string message, Type sender, Type args, Delegate callback, object source)
    {
        var weak = new WeakReference(subscriber);
        var target = callback.Target == subscriber ? null : callback.Target;
        var method = callback.Method;
        lock (Subscriptions) Subscriptions.Add(new(weak, message, sender, args, (s, a) =>
        {
            var t = target ?? (method.IsStatic ? null : weak.Target);
            if ((source == null || ReferenceEquals(source, s)) && (t != null || method.IsStatic))
            {
                method.Invoke(t, BindingFlags.DoNotWrapExceptions, null, args == null ? new[] { s } : new[] { s, a }, null);
            }
        }));
    }

    public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(sender, message, typeof(TSender), null, null);

    public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

    static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
    {
        // Pages the app has let go of (e.g. a replaced Shell) would be long collected on the phone.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        List<Subscription> hits;
        lock (Subscriptions)
        {
            Subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
            hits = Subscriptions.Where(s => s.Message == message && s.Sender.IsAssignableFrom(senderType) && s.Args == argsType).ToList();
        }
        foreach (var s in hits) s.Callback(sender, args);
    }
}

public static class DependencyService
{
    static readonly List<Type> Types = new();
    static readonly Dictionary<Type, object> Instances = new();

    public static void Register<T>() where T : class
    {
        lock (Types) if (!Types.Contains(typeof(T))) Types.Add(typeof(T));
    }

    public static T Get<T>() where T : class
    {
        lock (Types)
        {
            var t = Types.LastOrDefault(typeof(T).IsAssignableFrom);
            if (t == null) return null;
            if (!Instances.TryGetValue(t, out var o)) Instances[t] = o = Activator.CreateInstance(t);
            return (T)o;
        }
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ContentPropertyAttribute : Attribute
{
    public ContentPropertyAttribute(string name) => Name = name;

    public string Name { get; }
}

public sealed class ResourceDictionary : Dictionary<string, object>
{
}

[ContentProperty(nameof(Setters))]
public sealed class Style
{
    public Type TargetType { get; set; }
    public Style BasedOn { get; set; }
    public string Class { get; set; }
    public bool ApplyToDerivedTypes { get; set; }
    public IList<Setter> Setters { get; } = new List<Setter>();
}

// Kept as data: the property is its XAML name (e.g. "Shell.TitleColor").
[ContentProperty(nameof(Value))]
public sealed class Setter
{
    public string Property { get; set; }
    public object Value { get; set; }
    public string TargetName { get; set; }
}

public sealed class VisualStateGroupList : List<VisualStateGroup>
{
}

[ContentProperty(nameof(States))]
public sealed class VisualStateGroup
{
    public string Name { get; set; }
    public IList<VisualState> States { get; } = new List<VisualState>();
}

[ContentProperty(nameof(Setters))]
public sealed class VisualState
{
    public string Name { get; set; }
    public IList<Setter> Setters { get; } = new List<Setter>();
}

interface IOnPlatform
{
    object Value { get; }
}

// The Android value (the head this app runs as).
[ContentProperty(nameof(Platforms))]
public sealed class OnPlatform<T> : IOnPlatform
{
    public T Android { get; set; }

    public T iOS { get; set; }
    public T WinPhone { get; set; }
    public IList<On> Platforms { get; } = new List<On>();

    object IOnPlatform.Value => (T)this;

    public static implicit operator T(OnPlatform<T> p)
    {
        var on = p.Platforms.FirstOrDefault(o => o.Platform?.Split(',').Any(s => s.Trim() == Device.Android) == true);
        if (on != null) return (T)Xaml.XamlLoader.Convert(on.Value, typeof(T));
        return p.Android;
    }
}

public sealed class On
{
    public string Platform { get; set; }
    public object Value { get; set; }
}
