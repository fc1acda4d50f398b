/*
 * Stand-in of the phone's XAML parser: builds a component's objects from the XAML embedded in the
 * app's assembly, with names, resources, bindings, templates and event handlers, as the design
 * (shared/design.md, "XAML") sets out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>The embedded XAML whose name matches the uri's path, without case; null if none.</summary>
        private static XDocument Find(Assembly assembly, string path)
        {
            path = path.Split('?')[0].Replace('\\', '/').TrimStart('/');
            string name = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (Stream stream = assembly.GetManifestResourceStream(name)) return XDocument.Load(stream);
        }

        /// <summary>A new page of the app for a navigation uri, or null when no XAML has that name.</summary>
        public static Page CreatePage(Uri uri)
        {
            Assembly app = Application.Current.GetType().Assembly;
            XDocument xaml = Find(app, uri.OriginalString);
            if (xaml == null) return null;
            Type type = app.GetType((string)xaml.Root.Attribute(X + "Class"), true);
            return (Page)Activator.CreateInstance(type);
        }

        public static void LoadComponent(object component, Uri uri)
        {
            // "/Assembly;component/Path.xaml"
            string[] parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            XDocument xaml = Find(assembly, parts[1]) ?? throw new IOException("No XAML resource " + uri);
            var element = component as FrameworkElement;
            if (element != null) element.NameScope = new Dictionary<string, object>();
            new Context(component, element, new List<FrameworkElement>()).Fill(component, xaml.Root);
        }

        public static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return value.ToString();
            var text = value as string;
            if (text == null) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(ParseColor(text));
            if (type == typeof(object)) return text;
            return Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        private static Color ParseColor(string text)
        {
            if (text.StartsWith("#"))
            {
                uint v = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                if (text.Length == 7) v |= 0xFF000000;
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo named = typeof(Colors).GetProperty(text) ?? throw new FormatException("Unknown color " + text);
            return (Color)named.GetValue(null);
        }

        /// <summary>One load: the object whose methods handle the events, its name scope, and the ancestors for resources.</summary>
        private sealed class Context
        {
            private readonly object root;
            private readonly FrameworkElement scope;
            private readonly List<FrameworkElement> ancestors;

            public Context(object root, FrameworkElement scope, List<FrameworkElement> ancestors)
            {
                this.root = root;
                this.scope = scope;
                this.ancestors = ancestors;
            }

            private Type Resolve(XName name)
            {
                string ns = name.NamespaceName;
                // The presentation namespace maps here only to System.Windows.Controls and
                // System.Windows. An element from another namespace, such as SolidColorBrush from
                // System.Windows.Media, raises the unknown-type error, whereas the phone's parser
                // maps that namespace to the media and shape types as well.
                IEnumerable<string> namespaces = ns == Presentation
                    ? new[] { "System.Windows.Controls", "System.Windows" }
                    : new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (string n in namespaces)
                    {
                        Type type = assembly.GetType(n + "." + name.LocalName);
                        if (type != null) return type;
                    }
                }
                throw new InvalidOperationException("Unknown XAML type " + name);
            }

            private object Create(XElement e)
            {
                Type type = Resolve(e.Name);
                if (type == typeof(DataTemplate))
                {
                    var content = e.Elements().First();
                    var saved = ancestors.ToList();
                    var template = new DataTemplate();
                    template.Create = item =>
                    {
                        var element = (FrameworkElement)new Context(root, null, saved).Create(content);
                        element.NameScope = new Dictionary<string, object>();
                        return element;
                    };
                    return template;
                }
                object obj = Activator.CreateInstance(type);
                Fill(obj, e);
                return obj;
            }

            public void Fill(object obj, XElement e)
            {
                var element = obj as FrameworkElement;
                if (element != null) ancestors.Add(element);
                try
                {
                    foreach (XAttribute a in e.Attributes()) SetAttribute(obj, a);
                    foreach (XElement child in e.Elements())
                    {
                        if (child.Name.LocalName.Contains('.')) SetPropertyElement(obj, child);
                        else AddContent(obj, Create(child), child);
                    }
                }
                finally
                {
                    if (element != null) ancestors.Remove(element);
                }
            }

            private void SetAttribute(object obj, XAttribute a)
            {
                if (a.IsNamespaceDeclaration || a.Name == X + "Class" || a.Name == X + "Key") return;
                if (a.Name == X + "Name" || (a.Name.LocalName == "Name" && a.Name.Namespace == XNamespace.None))
                {
                    // A name on an object that is not a FrameworkElement, such as a Storyboard in
                    // resources, fails this cast. The phone's parser registers such names too.
                    var element = (FrameworkElement)obj;
                    element.Name = a.Value;
                    if (scope != null && scope != obj) scope.NameScope[a.Value] = obj;
                    return;
                }
                string name = a.Name.LocalName;
                if (name.Contains('.'))
                {
                    // attached property: Owner.Property
                    string[] parts = name.Split('.');
                    Type owner = Resolve(XName.Get(parts[0], a.Name.NamespaceName == "" ? Presentation : a.Name.NamespaceName));
                    MethodInfo set = owner.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                    if (set != null) set.Invoke(null, new[] { obj, Value(obj, a.Value, set.GetParameters()[1].ParameterType) });
                    return;
                }
                EventInfo ev = obj.GetType().GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(a.Value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        ?? throw new InvalidOperationException("No handler " + a.Value + " on " + root.GetType());
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
                    return;
                }
                PropertyInfo property = obj.GetType().GetProperty(name);
                // An attribute that names no writable property is skipped without error here. The
                // phone's parser throws a XamlParseException for an unknown attribute.
                if (property == null || !property.CanWrite) return;
                string text = a.Value;
                if (text.StartsWith("{Binding") || text.StartsWith("{ Binding"))
                {
                    var element = (FrameworkElement)obj;
                    var expression = new BindingExpression(element, property, (Binding)Markup(element, text));
                    element.Bindings.Add(expression);
                    expression.Apply();
                    return;
                }
                property.SetValue(obj, Value(obj, text, property.PropertyType));
            }

            private object Value(object obj, string text, Type type)
            {
                if (text.StartsWith("{}")) return ConvertValue(text.Substring(2), type);
                return text.StartsWith("{") ? Markup(obj, text) : ConvertValue(text, type);
            }

            /// <summary>{StaticResource Key} or {Binding Path, Name=Value, ...}, nested ones included.</summary>
            private object Markup(object obj, string text)
            {
                string inner = text.Substring(1, text.Length - 2).Trim();
                int space = inner.IndexOf(' ');
                string kind = space < 0 ? inner : inner.Substring(0, space);
                List<string> args = SplitArguments(space < 0 ? "" : inner.Substring(space + 1));
                if (kind == "StaticResource")
                {
                    string key = args[0];
                    foreach (FrameworkElement e in Enumerable.Reverse(ancestors))
                    {
                        if (e.Resources.Contains(key)) return e.Resources[key];
                    }
                    if (Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
                    throw new InvalidOperationException("Cannot find a resource with the name " + key);
                }
                // Every markup extension other than StaticResource reaches here and becomes a
                // Binding, so {x:Null} or {TemplateBinding Foreground} binds to the data context
                // instead. Arguments other than Path, Source, Converter and ConverterParameter,
                // such as Mode or ElementName, are dropped without error. The phone's parser
                // handles all of these.
                var binding = new Binding();
                foreach (string arg in args)
                {
                    int eq = arg.IndexOf('=');
                    if (eq < 0) { binding.Path = arg; continue; }
                    string name = arg.Substring(0, eq).Trim(), value = arg.Substring(eq + 1).Trim();
                    object v = value.StartsWith("{") ? Markup(obj, value) : value;
                    switch (name)
                    {
                        case "Path": binding.Path = value; break;
                        case "Source": binding.Source = v; break;
                        case "Converter": binding.Converter = (IValueConverter)v; break;
                        case "ConverterParameter": binding.ConverterParameter = v; break;
                    }
                }
                return binding;
            }

            private static List<string> SplitArguments(string text)
            {
                var args = new List<string>();
                int depth = 0, start = 0;
                for (int i = 0; i <= text.Length; i++)
                {
                    if (i == text.Length || (text[i] == ',' && depth == 0))
                    {
                        if (text.Substring(start, i - start).Trim().Length > 0) args.Add(text.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                    else if (text[i] == '{') depth++;
                    else if (text[i] == '}') depth--;
                }
                return args;
            }

            private void SetPropertyElement(object obj, XElement e)
            {
                string[] parts = e.Name.LocalName.Split('.');
                Type owner = Resolve(XName.Get(parts[0], e.Name.NamespaceName));
                if (!owner.IsInstanceOfType(obj))
                {
                    MethodInfo set = owner.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                    if (set != null) set.Invoke(null, new[] { obj, Create(e.Elements().First()) });
                    return;
                }
                PropertyInfo property = obj.GetType().GetProperty(parts[1]);
                if (property == null) return;
                object current = property.GetValue(obj);
                foreach (XElement child in e.Elements())
                {
                    object value = Create(child);
                    if (current is ResourceDictionary dictionary) dictionary.Add((string)child.Attribute(X + "Key"), value);
                    else if (current is IList list && !(value is IList)) list.Add(value);
                    else property.SetValue(obj, value);
                }
            }

            private static void AddContent(object parent, object child, XElement e)
            {
                switch (parent)
                {
                    case Panel panel: panel.Children.Add((UIElement)child); break;
                    case ItemsControl items: items.Items.Add(child); items.Refresh(); break;
                    case ContentControl content: content.Content = child; break;
                    case ApplicationBar bar: bar.Buttons.Add(child); break;
                    default: throw new InvalidOperationException(parent.GetType() + " cannot hold " + e.Name.LocalName);
                }
            }
        }
    }
}
