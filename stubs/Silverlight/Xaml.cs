// Stand-in for the Silverlight runtime: the XAML reader behind Application.LoadComponent and ResourceDictionary.Source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>Creates the elements of a XAML resource, sets their attributes, content and handlers, and fills the root's name scope.</summary>
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static Dictionary<string, Type> _presentation;

        sealed class Ctx
        {
            public object Root;
            public Assembly Local;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
            public object Item;
            public bool InTemplate;
        }

        static AssemblyLoadContext Alc { get { return AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly); } }

        static Assembly FindAssembly(string name)
        {
            var a = Alc.Assemblies.FirstOrDefault(x => x.GetName().Name == name);
            if (a != null) return a;
            try { return Alc.LoadFromAssemblyName(new AssemblyName(name)); } catch (IOException) { return null; }
        }

        /// <summary>Opens "/Assembly;component/path" from that assembly's resources, or "/path" from the application's.</summary>
        internal static Stream OpenResource(Uri uri)
        {
            string s = uri.OriginalString, path;
            int i = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            Assembly asm;
            if (i >= 0) { asm = FindAssembly(s.Substring(1, i - 1)); path = s.Substring(i + 11); }
            else { asm = Application.Current.GetType().Assembly; path = s.TrimStart('/'); }
            var name = asm == null ? null : asm.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
            if (name == null) throw new IOException("Resource not found: " + s);
            return asm.GetManifestResourceStream(name);
        }

        public static void Load(object component, Uri uri)
        {
            XElement root;
            using (var s = OpenResource(uri)) root = XElement.Load(s);
            var ctx = new Ctx { Root = component, Local = component is ResourceDictionary ? Application.Current.GetType().Assembly : component.GetType().Assembly };
            if (component is FrameworkElement fe) fe.NameScope = ctx.Names;
            Fill(component, root, ctx);
        }

        static Type ResolveType(XName name, Assembly local)
        {
            string ns = name.NamespaceName;
            if (!ns.StartsWith("clr-namespace:"))
            {
                if (_presentation == null)
                {
                    _presentation = new Dictionary<string, Type>();
                    foreach (var t in typeof(XamlLoader).Assembly.GetExportedTypes().Where(t => t.Namespace.StartsWith("System.Windows")))
                        if (!_presentation.ContainsKey(t.Name)) _presentation[t.Name] = t;
                }
                Type p;
                if (_presentation.TryGetValue(name.LocalName, out p)) return p;
                throw new InvalidOperationException("Unknown XAML type " + name);
            }
            var parts = ns.Substring(14).Split(';');
            string full = parts[0] + "." + name.LocalName;
            var asmName = parts.Length > 1 ? parts[1].Trim().Substring(9) : null;
            var first = asmName == null ? local : FindAssembly(asmName);
            var type = (first == null ? null : first.GetType(full)) ?? typeof(XamlLoader).Assembly.GetType(full)
                ?? Alc.Assemblies.Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
            if (type == null) throw new InvalidOperationException("Unknown XAML type " + name);
            return type;
        }

        static void Register(Ctx ctx, string name, object obj)
        {
            if (ctx.InTemplate) return;
            ctx.Names[name] = obj;
            if (obj is FrameworkElement fe && fe.Name == null) fe.Name = name;
        }

        static void Fill(object obj, XElement el, Ctx ctx)
        {
            foreach (var a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration) continue;
                if (a.Name == X + "Name" || (a.Name.Namespace == XNamespace.None && a.Name.LocalName == "Name")) { Register(ctx, a.Value, obj); continue; }
                // Every prefixed attribute other than x:Name is skipped, such as x:Uid or
                // design-time ones. Silverlight skips a design-time namespace only when
                // mc:Ignorable lists it.
                if (a.Name.Namespace != XNamespace.None) continue;
                SetMember(obj, a.Name.LocalName, a.Value, ctx);
            }
            if (obj is Storyboard sb) { var names = ctx.Names; sb.Names = n => { object v; return names.TryGetValue(n, out v) ? v : null; }; }
            foreach (var node in el.Nodes())
            {
                if (node is XText t)
                {
                    if (t.Value.Trim().Length > 0) AddContent(obj, t.Value.Trim(), null);
                    continue;
                }
                var c = node as XElement;
                if (c == null) continue;
                int dot = c.Name.LocalName.IndexOf('.');
                if (dot < 0) { AddContent(obj, Create(c, ctx), c); continue; }
                string prop = c.Name.LocalName.Substring(dot + 1);
                var items = c.Elements().Select(e => new KeyValuePair<XElement, object>(e, Create(e, ctx))).ToList();
                object single = items.Count == 1 ? items[0].Value : (object)c.Value.Trim();
                var pi = FindProperty(obj.GetType(), prop);
                if (pi != null)
                {
                    var cur = pi.GetValue(obj);
                    if (cur is IDictionary || (cur is IList && !pi.PropertyType.IsInstanceOfType(single)))
                        foreach (var i in items) AddTo(cur, i.Value, i.Key);
                    else pi.SetValue(obj, ConvertValue(single, pi.PropertyType));
                    continue;
                }
                var owner = ResolveType(c.Name.Namespace + c.Name.LocalName.Substring(0, dot), ctx.Local);
                var get = owner.GetMethod("Get" + prop, BindingFlags.Public | BindingFlags.Static);
                if (get != null && get.Invoke(null, new[] { obj }) is IList list) { foreach (var i in items) list.Add(i.Value); continue; }
                var set = owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
                set.Invoke(null, new[] { obj, ConvertValue(single, set.GetParameters()[1].ParameterType) });
            }
        }

        static object Create(XElement el, Ctx ctx)
        {
            var type = ResolveType(el.Name, ctx.Local);
            if (type.IsValueType || type == typeof(string)) return ConvertValue(el.Value.Trim(), type);
            if (type == typeof(DataTemplate))
            {
                var content = el.Elements().First();
                return new DataTemplate
                {
                    Create = item =>
                    {
                        var tctx = new Ctx { Root = ctx.Root, Local = ctx.Local, Item = item, InTemplate = true };
                        return (UIElement)Create(content, tctx);
                    }
                };
            }
            var obj = Activator.CreateInstance(type);
            Fill(obj, el, ctx);
            return obj;
        }

        static void AddContent(object obj, object child, XElement el)
        {
            if (obj is IDictionary) { AddTo(obj, child, el); return; }
            var attr = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            if (attr == null) throw new InvalidOperationException(obj.GetType().Name + " takes no content");
            var pi = FindProperty(obj.GetType(), attr.Name);
            var cur = pi.GetValue(obj);
            if (cur is IList && !(cur is string)) AddTo(cur, child, el);
            else pi.SetValue(obj, ConvertValue(child, pi.PropertyType));
        }

        static void AddTo(object collection, object item, XElement el)
        {
            if (collection is IDictionary dict)
            {
                object key = el == null ? null : (string)el.Attribute(X + "Key") ?? (string)el.Attribute(X + "Name");
                if (key == null && item is Style st) key = st.TargetType;
                dict[key] = item;
            }
            else ((IList)collection).Add(item);
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null) return pi;
            }
            return null;
        }

        static void SetMember(object obj, string name, string value, Ctx ctx)
        {
            var ev = name.Contains('.') ? null : obj.GetType().GetEvent(name);
            if (ev != null)
            {
                var mi = ctx.Root.GetType().GetMethod(value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (mi == null) throw new InvalidOperationException("No handler " + value + " on " + ctx.Root.GetType().Name);
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, mi));
                return;
            }
            object v = value;
            // Only x:Null, StaticResource and Binding are read; any other extension, such as
            // TemplateBinding, stays as its raw text. Binding copies the template item's property
            // once and gives null outside a DataTemplate, instead of making a live binding to the
            // DataContext as Silverlight does.
            if (value.StartsWith("{"))
            {
                var ext = value.Trim('{', '}').Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (ext[0] == "x:Null") v = null;
                else if (ext[0] == "StaticResource") v = FindResource(ctx.Root, ext[1].Trim());
                else if (ext[0] == "Binding") v = ctx.Item == null ? null : ext.Length == 1 ? ctx.Item : ctx.Item.GetType().GetProperty(ext[1].Replace("Path=", "").Trim()).GetValue(ctx.Item);
            }
            SetProperty(obj, name, v);
        }

        /// <summary>
        /// Only the root's Resources and then the application's are searched, not the resources of
        /// the elements in between as in Silverlight. A key found in neither fails.
        /// </summary>
        static object FindResource(object root, string key)
        {
            object v;
            if (root is FrameworkElement fe && fe.Resources.TryGetValue(key, out v)) return v;
            return Application.Current.Resources[key];
        }

        /// <summary>Sets a property by name, or an attached one ("Grid.Row") through its owner's static setter, converting the value.</summary>
        internal static void SetProperty(object obj, string name, object value)
        {
            int dot = name.IndexOf('.');
            string owner = dot > 0 ? name.Substring(0, dot) : null, prop = dot > 0 ? name.Substring(dot + 1) : name;
            var pi = FindProperty(obj.GetType(), prop);
            if (pi != null && pi.CanWrite && (owner == null || HasBase(obj.GetType(), owner)))
            {
                pi.SetValue(obj, ConvertValue(value, pi.PropertyType));
                return;
            }
            var ownerType = ResolveType(XName.Get(owner ?? obj.GetType().Name, "presentation"), null);
            var set = ownerType.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
            if (set == null) throw new InvalidOperationException("No property " + name + " on " + obj.GetType().Name);
            set.Invoke(null, new[] { obj, ConvertValue(value, set.GetParameters()[1].ParameterType) });
        }

        static bool HasBase(Type t, string name)
        {
            for (; t != null; t = t.BaseType) if (t.Name == name) return true;
            return false;
        }

        static object ConvertValue(object value, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            var s = value as string;
            if (value == null || t.IsInstanceOfType(value)) return value;
            if (s == null) return Convert.ChangeType(value, t, Inv);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, Inv);
            if (t == typeof(int) || t == typeof(bool)) return Convert.ChangeType(s, t, Inv);
            if (t == typeof(Thickness))
            {
                var n = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, Inv)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            // Only the first number is kept, since this stub's CornerRadius has one corner;
            // Silverlight reads "4,4,0,0" as four separate corners.
            if (t == typeof(CornerRadius)) return new CornerRadius(double.Parse(s.Split(',')[0], Inv));
            if (t == typeof(Color)) return Color.Parse(s);
            if (typeof(Brush).IsAssignableFrom(t)) return new SolidColorBrush(Color.Parse(s));
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (t == typeof(ImageSource)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            // Only time spans parse here; Silverlight also accepts "Automatic" and "Forever" for a
            // Duration.
            if (t == typeof(Duration)) return new Duration(TimeSpan.Parse(s, Inv));
            if (t == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(s, Inv));
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (t == typeof(GridLength)) return GridLength.Parse(s);
            if (t == typeof(Cursor)) return typeof(Cursors).GetProperty(s).GetValue(null);
            if (t == typeof(PropertyPath)) return new PropertyPath(s);
            if (t == typeof(Type)) return ResolveType(XName.Get(s, "presentation"), null);
            if (t == typeof(object)) return s;
            throw new InvalidOperationException("Cannot convert '" + s + "' to " + t.Name);
        }
    }
}
