// Stand-in for Xamarin.Forms' XAML runtime (not served here), written for Launchpad GALVADOR: a small reflection
// loader for the XAML the generated InitializeComponent passes in. A name it can't resolve is an error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml;

public enum XamlCompilationOptions
{
    Skip = 1, Compile = 2
}

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
public sealed class XamlCompilationAttribute : Attribute
{
    public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;

    public XamlCompilationOptions XamlCompilationOptions { get; set; }
}

public sealed class XamlParseException : Exception
{
    public XamlParseException(string message, XObject at = null, Exception inner = null)
        : base(at is IXmlLineInfo li && li.HasLineInfo() ? $"Position {li.LineNumber}:{li.LinePosition}. {message}" : message, inner)
    {
    }
}

public static class Extensions
{
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
    {
        var root = XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root;
        var loader = new XamlLoader(view, new List<ResourceDictionary>());
        if (!loader.TypeOf(root).IsInstanceOfType(view)) throw new XamlParseException($"{root.Name.LocalName} is not a base of {view.GetType()}", root);
        loader.Fill(view, root);
        if (view is Element e) e.NameScope = loader.Names;
        return view;
    }
}

// A DataTemplate's XAML, built anew on each CreateContent with the owner's handlers and resources.
sealed class XamlTemplate
{
    readonly XElement _xaml;
    readonly object _root;
    readonly List<ResourceDictionary> _scopes;

    internal XamlTemplate(XElement xaml, object root, List<ResourceDictionary> scopes)
    {
        _xaml = xaml;
        _root = root;
        _scopes = scopes;
    }

    internal object Create()
    {
        var content = _xaml.Elements().SingleOrDefault();
        if (content == null) return null;
        var loader = new XamlLoader(_root, _scopes.ToList());
        var o = loader.Build(content);
        if (o is Element e) e.NameScope = loader.Names;
        return o;
    }
}

sealed class XamlLoader
{
    const string FormsNs = "http://xamarin.com/schemas/2014/forms";
    const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
    static readonly object Unset = new();
    static readonly Dictionary<string, Type> Types = new();

    readonly object _root;
    readonly List<ResourceDictionary> _scopes;
    internal readonly Dictionary<string, object> Names = new();

    internal XamlLoader(object root, List<ResourceDictionary> scopes)
    {
        _root = root;
        _scopes = scopes;
    }

    internal Type TypeOf(XElement e) => ResolveType(e.Name.NamespaceName, e.Name.LocalName, e, e.Attribute(XName.Get("TypeArguments", XNs))?.Value);

    Type ResolveTypeName(string name, XElement e)
    {
        var i = name.IndexOf(':');
        var ns = i < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(name[..i]) ?? throw new XamlParseException($"Unknown prefix in {name}", e);
        return ResolveType(ns.NamespaceName, name[(i + 1)..], e);
    }

    // Default xmlns → Xamarin.Forms; clr-namespace:N[;assembly=A] → N in any loaded assembly (A is only a hint).
    Type ResolveType(string ns, string name, XElement e, string typeArguments = null)
    {
        string clr, assembly = null;
        if (ns == FormsNs) clr = "Xamarin.Forms";
        else if (ns.StartsWith("clr-namespace:"))
        {
            var parts = ns["clr-namespace:".Length..].Split(';');
            clr = parts[0].Trim();
            assembly = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?["assembly=".Length..];
        }
        else throw new XamlParseException($"Unknown XML namespace {ns}", e);
        var full = clr + "." + name + (typeArguments != null ? "`1" : "");
        var t = FindType(full, assembly) ?? throw new XamlParseException($"Type {name} not found in {ns}", e);
        return typeArguments == null ? t : t.MakeGenericType(typeArguments.Split(',').Select(a => ResolveTypeName(a.Trim(), e)).ToArray());
    }

    Type FindType(string full, string assembly)
    {
        lock (Types)
        {
            if (Types.TryGetValue(full, out var t)) return t;
            var names = _root.GetType().Assembly.GetReferencedAssemblies().Select(a => a.FullName).Append(assembly).Where(n => n != null);
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Concat(names.Select(Load).Where(a => a != null)))
            {
                if ((t = a.GetType(full)) != null) return Types[full] = t;
            }
            return null;
        }
    }

    static Assembly Load(string name)
    {
        try
        {
            return Assembly.Load(name);
        }
        catch (Exception e) when (e is IOException or BadImageFormatException)
        {
            return null;
        }
    }

    internal object Build(XElement e)
    {
        var type = TypeOf(e);
        object o;
        if (type == typeof(DataTemplate)) o = new DataTemplate(new XamlTemplate(e, _root, _scopes.ToList()));
        else if (!e.HasElements && e.Value.Trim().Length > 0 && ContentProperty(type) == null) o = Convert(e.Value.Trim(), type);
        else o = Activator.CreateInstance(type, true);
        if (type == typeof(DataTemplate)) Name(o, e);
        else Fill(o, e);
        return o;
    }

    void Name(object o, XElement e)
    {
        var name = e.Attribute(XName.Get("Name", XNs))?.Value;
        if (name == null) return;
        Names[name] = o;
        var p = Reflect.Property(o.GetType(), "Name");
        if (p?.PropertyType == typeof(string) && p.CanWrite) p.SetValue(o, name);
    }

    internal void Fill(object o, XElement e)
    {
        var scopes = _scopes.Count;
        Name(o, e);
        foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != XNs))
        {
            try
            {
                SetAttribute(o, a, e);
            }
            catch (Exception x) when (x is not XamlParseException)
            {
                throw new XamlParseException($"{a.Name.LocalName}=\"{a.Value}\": {x.Message}", a, x);
            }
        }
        foreach (var c in e.Elements())
        {
            if (c.Name.LocalName.Contains('.')) SetPropertyElement(o, c);
            else AddContent(o, c);
        }
        _scopes.RemoveRange(scopes, _scopes.Count - scopes);
    }

    void SetAttribute(object o, XAttribute a, XElement e)
    {
        var name = a.Name.LocalName;
        var dot = name.IndexOf('.');
        if (dot > 0)
        {
            var owner = ResolveType(a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace().NamespaceName : a.Name.NamespaceName, name[..dot], e);
            name = name[(dot + 1)..];
            if (Attached(owner, name) is BindableProperty bp)
            {
                var v = Evaluate(a.Value, bp.ReturnType, e);
                if (v != Unset) ((BindableObject)o).SetValue(bp, Coerce(v, bp.ReturnType));
                return;
            }
        }
        var ev = o.GetType().GetEvent(name);
        if (ev != null)
        {
            Wire(o, ev, a.Value, e);
            return;
        }
        var p = Reflect.Property(o.GetType(), name) ?? throw new XamlParseException($"No property {name} on {o.GetType()}", a);
        Set(o, p, Evaluate(a.Value, p.PropertyType, e));
    }

    static BindableProperty Attached(Type owner, string name)
        => owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

    void Set(object o, PropertyInfo p, object v)
    {
        if (v == Unset) return;
        if (v is BindingBase b)
        {
            ((BindableObject)o).SetBinding(p.Name, b);
            return;
        }
        if (!p.CanWrite) throw new XamlParseException($"Property {p.Name} of {o.GetType()} can't be set");
        p.SetValue(o, Coerce(v, p.PropertyType));
    }

    void Wire(object o, EventInfo ev, string handler, XElement e)
    {
        MethodInfo m = null;
        for (var t = _root.GetType(); t != null && m == null; t = t.BaseType)
        {
            m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == handler);
        }
        if (m == null) throw new XamlParseException($"No method {handler} on {_root.GetType()}", e);
        ev.AddEventHandler(o, m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m) : Delegate.CreateDelegate(ev.EventHandlerType, _root, m));
    }

    void SetPropertyElement(object o, XElement c)
    {
        var name = c.Name.LocalName;
        var dot = name.IndexOf('.');
        var owner = ResolveType(c.Name.NamespaceName, name[..dot], c);
        name = name[(dot + 1)..];
        if (!owner.IsInstanceOfType(o))
        {
            var bp = Attached(owner, name) ?? throw new XamlParseException($"No attached property {c.Name.LocalName}", c);
            ((BindableObject)o).SetValue(bp, Coerce(Build(c.Elements().Single()), bp.ReturnType));
        }
        else if (name == "Resources" && o is VisualElement or Application)
        {
            var rd = o is Application app ? app.Resources : ((VisualElement)o).Resources;
            _scopes.Add(rd);
            foreach (var r in c.Elements()) AddResource(rd, r);
        }
        else SetContent(o, Reflect.Property(o.GetType(), name) ?? throw new XamlParseException($"No property {name} on {o.GetType()}", c), c.Elements());
    }

    void AddResource(ResourceDictionary rd, XElement r)
    {
        var key = r.Attribute(XName.Get("Key", XNs))?.Value;
        if (key == null && r.Name == XName.Get("ResourceDictionary", FormsNs))
        {
            foreach (var x in r.Elements()) AddResource(rd, x);
            return;
        }
        var v = Build(r);
        rd[key ?? (v is Style s ? s.Class ?? s.TargetType.FullName : throw new XamlParseException("Resource without x:Key", r))] = v;
    }

    static PropertyInfo ContentProperty(Type t)
        => t.GetCustomAttribute<ContentPropertyAttribute>(true) is ContentPropertyAttribute a ? Reflect.Property(t, a.Name)
            : new[] { "Content", "Children", "Items" }.Select(n => Reflect.Property(t, n)).FirstOrDefault(p => p != null);

    void AddContent(object o, XElement c)
    {
        if (o is ResourceDictionary rd) AddResource(rd, c);
        else if (o is IAddChild ac) ac.AddChild(Build(c));
        else if (o is IList list && ContentProperty(o.GetType()) == null) list.Add(Build(c));
        else SetContent(o, ContentProperty(o.GetType()) ?? throw new XamlParseException($"{o.GetType()} takes no content", c), new[] { c });
    }

    // One value that fits is set; otherwise the children are added to the collection the property holds.
    void SetContent(object o, PropertyInfo p, IEnumerable<XElement> children)
    {
        var values = children.Select(Build).ToList();
        var t = p.PropertyType;
        if (values.Count == 1 && p.CanWrite && (t.IsInstanceOfType(Unwrap(values[0])) || t == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(t)))
        {
            Set(o, p, values[0]);
            return;
        }
        var list = p.GetValue(o) as IList;
        if (list == null && p.CanWrite && !t.IsAbstract && typeof(IList).IsAssignableFrom(t)) p.SetValue(o, list = (IList)Activator.CreateInstance(t));
        if (list == null) throw new XamlParseException($"Property {p.Name} of {o.GetType()} takes no items");
        foreach (var v in values) list.Add(Unwrap(v));
    }

    static object Unwrap(object v) => v is IOnPlatform op ? op.Value : v;

    static object Coerce(object v, Type t)
    {
        v = Unwrap(v);
        if (v is string s && t != typeof(object)) return Convert(s, t);
        return Reflect.TryCoerce(v, t, out var r) ? r : throw new XamlParseException($"Cannot use {v} as {t}");
    }

    object Evaluate(string s, Type t, XElement e)
    {
        if (s.StartsWith("{}")) return s[2..];
        if (!s.StartsWith("{")) return t == typeof(Type) ? ResolveTypeName(s, e) : s;
        var i = 0;
        return Markup(Parse(s, ref i), e);
    }

    bool Lookup(string key, out object v)
    {
        for (var i = _scopes.Count - 1; i >= 0; i--)
        {
            if (_scopes[i].TryGetValue(key, out v)) return true;
        }
        v = null;
        return Application.Current?.Resources?.TryGetValue(key, out v) == true;
    }

    object Markup(MarkupNode m, XElement e)
    {
        var name = m.Name;
        var colon = name.IndexOf(':');
        if (colon > 0 && e.GetNamespaceOfPrefix(name[..colon])?.NamespaceName == XNs) name = "x:" + name[(colon + 1)..];
        var first = m.Args.FirstOrDefault(a => a.Key == null).Value as string;
        object found;
        switch (name)
        {
            case "Binding":
                var b = new Binding();
                foreach (var (k, v) in m.Args)
                {
                    switch (k)
                    {
                        case null or "Path": b.Path = (string)v; break;
                        case "Mode": b.Mode = Enum.Parse<BindingMode>((string)v); break;
                        case "Converter": b.Converter = (IValueConverter)Value(v, e); break;
                        case "ConverterParameter": b.ConverterParameter = Value(v, e); break;
                        case "StringFormat": b.StringFormat = (string)v; break;
                        case "Source": b.Source = Value(v, e); break;
                        // Only the six keys above are read here. Any other Binding key, such as
                        // FallbackValue or TargetNullValue, throws in this stub, whereas
                        // Xamarin.Forms accepts them.
                        default: throw new XamlParseException($"Binding has no {k}", e);
                    }
                }
                return b;
            case "StaticResource":
                return Lookup(first, out found) ? found : throw new XamlParseException($"No resource {first}", e);
            case "DynamicResource":
                // In this stub the key is looked up once and its value is set, or the property is
                // left unset if the key is absent. Xamarin.Forms instead keeps the property
                // tracking the key, so later changes to the resource show up.
                return Lookup(first, out found) ? found : Unset;
            case "x:Reference":
                return Names.TryGetValue(first, out found) ? found : throw new XamlParseException($"No element named {first}", e);
            case "OnPlatform":
                // This stub always takes the Android value and leaves the property unset when
                // there is none. Xamarin.Forms picks the value for the platform it runs on and
                // falls back to Default.
                var on = m.Args.FirstOrDefault(a => a.Key == Device.Android).Value;
                return on == null ? Unset : Value(on, e);
            case "DataTemplate":
                return new DataTemplate(ResolveTypeName(first, e));
            default:
                throw new XamlParseException($"Unknown markup extension {m.Name}", e);
        }
    }

    object Value(object v, XElement e) => v is MarkupNode m ? Markup(m, e) : v;

    sealed record MarkupNode(string Name, List<(string Key, object Value)> Args);

    // {Name positional, Key=value, Key={Nested}, Key='quoted'}
    static MarkupNode Parse(string s, ref int i)
    {
        i++;
        var start = i;
        while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',') i++;
        var node = new MarkupNode(s[start..i], new());
        while (true)
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
            if (i >= s.Length) throw new XamlParseException($"Unclosed markup extension {s}");
            if (s[i] == '}')
            {
                i++;
                return node;
            }
            string key = null;
            var v = Token(s, ref i);
            if (v is string k && i < s.Length && s[i] == '=')
            {
                i++;
                while (char.IsWhiteSpace(s[i])) i++;
                key = k.Trim();
                v = Token(s, ref i);
            }
            node.Args.Add((key, v is string t ? t.Trim() : v));
        }
    }

    static object Token(string s, ref int i)
    {
        if (s[i] == '{') return Parse(s, ref i);
        if (s[i] is '\'' or '"')
        {
            var q = s[i];
            var end = s.IndexOf(q, i + 1);
            if (end < 0) throw new XamlParseException($"Unclosed quote in {s}");
            var text = s[(i + 1)..end];
            i = end + 1;
            return text;
        }
        var start = i;
        while (i < s.Length && s[i] != ',' && s[i] != '}' && s[i] != '=') i++;
        return s[start..i];
    }

    // Text → value of type t: numbers, bools, enums, named font sizes, Color (#hex or name), Thickness, GridLength,
    // static members of t (LayoutOptions, Keyboard, Color.Accent, ...), implicit conversions from string.
    internal static object Convert(object value, Type type)
    {
        if (value is not string s) return Coerce(value, type);
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (t == typeof(string) || t == typeof(object)) return s;
        s = s.Trim();
        var inv = CultureInfo.InvariantCulture;
        if (t.IsEnum) return Enum.Parse(t, s, true);
        if (t == typeof(bool)) return bool.Parse(s);
        if (t == typeof(double) && !double.TryParse(s, NumberStyles.Float, inv, out _) && Enum.TryParse<NamedSize>(s, out var size)) return Device.GetNamedSize(size, null);
        if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, inv);
        if (t == typeof(DateTime)) return DateTime.Parse(s, inv);
        if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, inv);
        if (t == typeof(Color) && s.StartsWith("#")) return Color.FromHex(s);
        if (t == typeof(Thickness))
        {
            var n = s.Split(',').Select(x => double.Parse(x, inv)).ToArray();
            return n.Length switch
            {
                1 => new Thickness(n[0]),
                2 => new Thickness(n[0], n[1]),
                4 => new Thickness(n[0], n[1], n[2], n[3]),
                _ => throw new XamlParseException($"Bad thickness {s}")
            };
        }
        if (t == typeof(GridLength))
        {
            if (s == "Auto") return GridLength.Auto;
            return s.EndsWith('*') ? new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], inv), GridUnitType.Star) : new GridLength(double.Parse(s, inv));
        }
        var member = (object)t.GetProperty(s, BindingFlags.Public | BindingFlags.Static) ?? t.GetField(s, BindingFlags.Public | BindingFlags.Static);
        var v = member is PropertyInfo p ? p.GetValue(null) : (member as FieldInfo)?.GetValue(null);
        if (t.IsInstanceOfType(v)) return v;
        var op = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && t.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType == typeof(string));
        return op?.Invoke(null, new object[] { s }) ?? throw new XamlParseException($"Cannot convert \"{s}\" to {t}");
    }
}
