/*
 * Stand-in of the phone's Silverlight core (System.Windows): elements with names, data context,
 * bindings, resources and the Loaded, Tap and key events; the Application; message boxes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using PhoneStandIn;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public double Opacity { get; set; } = 1;

        public event EventHandler<GestureEventArgs> Tap;

        public event KeyEventHandler KeyUp;

        public event RoutedEventHandler GotFocus;

        internal virtual void RaiseTap()
        {
            Tap?.Invoke(this, new GestureEventArgs { OriginalSource = this });
        }

        internal void RaiseGotFocus()
        {
            GotFocus?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseKeyUp(Key key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs(key) { OriginalSource = this });
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool hasDataContext;
        private FrameworkElement parent;
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }

        public XmlLanguage Language { get; set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;

        public DependencyObject Parent { get { return parent; } }

        internal FrameworkElement ParentElement
        {
            get { return parent; }
            set
            {
                parent = value;
                if (!hasDataContext) RefreshBindings();
            }
        }

        /// <summary>Inherited from the parent unless set here; a change refreshes the bindings below.</summary>
        public object DataContext
        {
            get { return hasDataContext ? dataContext : parent?.DataContext; }
            set
            {
                object old = DataContext;
                dataContext = value;
                hasDataContext = true;
                if (!ReferenceEquals(old, value)) RefreshBindings();
            }
        }

        internal FrameworkElement ContextMenu;

        /// <summary>The elements below this one, as the host walks them.</summary>
        internal virtual IEnumerable<FrameworkElement> Below { get { return Enumerable.Empty<FrameworkElement>(); } }

        internal void RefreshBindings()
        {
            foreach (BindingExpression binding in Bindings) binding.Apply();
            foreach (FrameworkElement child in Below.ToList())
            {
                if (!child.hasDataContext) child.RefreshBindings();
            }
            ContextMenu?.RefreshBindings();
        }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.parent)
            {
                object found;
                if (e.NameScope != null) return e.NameScope.TryGetValue(name, out found) ? found : null;
            }
            return null;
        }

        internal virtual void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            foreach (FrameworkElement child in Below.ToList()) child.RaiseLoaded();
        }

        internal object FindResource(object key)
        {
            for (FrameworkElement e = this; e != null; e = e.parent)
            {
                if (e.Resources.Contains(key)) return e.Resources[key];
            }
            return Application.Current?.Resources[key];
        }
    }

    public class ResourceDictionary : IEnumerable
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        /// <summary>A missing key gives null, as on the phone.</summary>
        public object this[object key]
        {
            get { object value; return items.TryGetValue(key, out value) ? value : null; }
            set { items[key] = value; }
        }

        public void Add(object key, object value)
        {
            items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return items.ContainsKey(key);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class DataTemplate : DependencyObject
    {
        internal Func<object, FrameworkElement> Create;

        public DependencyObject LoadContent()
        {
            return Create(null);
        }
    }

    public sealed class TextDecorationCollection
    {
    }

    public static class TextDecorations
    {
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection();
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            // Only these four theme resources are set, and the theme and accent are fixed. Any
            // other phone theme key, such as PhoneChromeBrush or PhoneFontSizeNormal, finds
            // nothing here, while the phone supplies all its theme resources and takes the theme
            // and accent from the user's settings.
            Resources["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            Resources["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
            // The stand-in phone is in the dark theme.
            Resources["PhoneDarkThemeVisibility"] = Visibility.Visible;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }

        /// <summary>Builds the component's objects from the XAML embedded under the uri.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    /// <summary>The phone shows the box; the stand-in prints it and answers OK.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>
        /// The answer is OK even for OKCancel, so a caller's Cancel branch never runs here. Nothing
        /// waits for the user, as the phone's modal box does.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Handset.Say("message box: " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Input
{
    /// <summary>
    /// Only a few of the phone's Key members are declared here.
    /// </summary>
    public enum Key { None = 0, Back = 1, Tab = 2, Enter = 3, Space = 9, D0 = 20, A = 30, Unknown = 255 }

    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }

    /// <summary>
    /// There is no Mode, ElementName or RelativeSource, so every binding here flows one way from
    /// source to target and ConvertBack is never called. In Silverlight, TwoWay bindings write
    /// edits back to the source.
    /// </summary>
    public class Binding
    {
        public string Path { get; set; }

        public object Source { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }
    }

    /// <summary>One property of one element bound to a path of its data context or of a source.</summary>
    internal sealed class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly Binding binding;
        private INotifyPropertyChanged observed;

        public BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        public void Apply()
        {
            object source = binding.Source ?? target.DataContext;
            if (observed != null) observed.PropertyChanged -= SourceChanged;
            observed = source as INotifyPropertyChanged;
            if (observed != null) observed.PropertyChanged += SourceChanged;

            object value = source;
            if (!string.IsNullOrEmpty(binding.Path))
            {
                foreach (string step in binding.Path.Split('.'))
                {
                    if (value == null) break;
                    PropertyInfo p = value.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                    value = p?.GetValue(p.GetMethod.IsStatic ? null : value);
                }
            }
            if (binding.Converter != null && source != null)
            {
                value = binding.Converter.Convert(value, property.PropertyType, binding.ConverterParameter, Globalization.CultureInfo.CurrentCulture);
            }
            property.SetValue(target, XamlLoader.ConvertValue(value, property.PropertyType));
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named by the path's first step reapplies the binding. A change raised
            // by an object further along a dotted path is not heard, unlike Silverlight, which
            // listens at each step of the path.
            if (string.IsNullOrEmpty(binding.Path) || e.PropertyName == binding.Path.Split('.')[0])
            {
                Apply();
            }
        }
    }
}

namespace System.Windows.Markup
{
    public class XmlLanguage
    {
        public string IetfLanguageTag { get; private set; }

        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            return new XmlLanguage { IetfLanguageTag = ietfLanguageTag };
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The UI thread's dispatcher: BeginInvoke queues the call.</summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();

        public void BeginInvoke(Action a)
        {
            Handset.Ui.Enqueue(a);
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            Handset.Ui.Enqueue(() => d.DynamicInvoke(args));
        }
    }

    /// <summary>Ticks on the UI thread, by the clock of the phone's timers.</summary>
    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Handset.Ui.AddTimer(this);
        }

        internal void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    /// <summary>
    /// Only three named colors exist here, against the many properties of the phone's Colors class.
    /// The XAML loader reads color names from this class.
    /// </summary>
    public static class Colors
    {
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal long Length;

        /// <summary>The stand-in keeps only the size of the picture; it draws nothing.</summary>
        public void SetSource(IO.Stream streamSource)
        {
            Length = streamSource.Length;
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
    }
}

namespace System.Windows.Media.Animation
{
    public sealed class Storyboard
    {
    }
}

namespace System.Windows.Ink
{
    public sealed class Stroke
    {
    }
}

namespace System.Windows.Documents
{
    public sealed class Run
    {
    }
}
