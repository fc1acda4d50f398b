/*
 * Stand-in of the phone's own controls and of its toolkit (Microsoft.Phone.Controls): the Pivot,
 * the grouped LongListSelector, the context menu and the progress bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>Raises SelectionChanged when its first item becomes current on load, and on each change.</summary>
    public class Pivot : ItemsControl
    {
        private int selectedIndex;
        private bool raised;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex) return;
                object old = SelectedItem;
                selectedIndex = value;
                Raise(old);
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        private void Raise(object old)
        {
            raised = true;
            IList removed = old == null ? new List<object>() : new List<object> { old };
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed, new List<object> { SelectedItem }) { OriginalSource = this });
        }

        internal override void RaiseLoaded()
        {
            base.RaiseLoaded();
            if (!raised) Raise(null);
        }
    }

    /// <summary>The toolkit's grouped list: each group shows its header, then its items.</summary>
    public class LongListSelector : Control
    {
        private IEnumerable itemsSource;
        private object selectedItem;
        internal readonly List<FrameworkElement> Headers = new List<FrameworkElement>();
        internal readonly List<object> FlatItems = new List<object>();
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();

        public DataTemplate ItemTemplate { get; set; }

        public DataTemplate GroupHeaderTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                Headers.Clear();
                FlatItems.Clear();
                Containers.Clear();
                foreach (object group in value ?? new object[0])
                {
                    Headers.Add(Make(GroupHeaderTemplate, group));
                    // Each entry of ItemsSource is taken as a group and cast to IEnumerable, and
                    // every header and item container is built at once. The toolkit's list creates
                    // containers as they come into view.
                    foreach (object item in (IEnumerable)group)
                    {
                        FlatItems.Add(item);
                        Containers.Add(Make(ItemTemplate, item));
                    }
                }
            }
        }

        private FrameworkElement Make(DataTemplate template, object data)
        {
            var container = new ContentControl { DataContext = data, Content = template != null ? template.Create(data) : data };
            container.ParentElement = this;
            return container;
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(value, selectedItem)) return;
                object old = selectedItem;
                selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                    old == null ? new List<object>() : new List<object> { old },
                    value == null ? new List<object>() : new List<object> { value }) { OriginalSource = this });
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal override IEnumerable<FrameworkElement> Below { get { return Headers.Concat(Containers); } }
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }

        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class ContextMenu : ItemsControl
    {
    }

    public static class ContextMenuService
    {
        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return ((FrameworkElement)element).ContextMenu as ContextMenu;
        }

        /// <summary>The menu takes its data context from the element it belongs to.</summary>
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            var owner = (FrameworkElement)element;
            owner.ContextMenu = value;
            // A null menu throws here, whereas the toolkit accepts null to remove an element's
            // menu.
            value.ParentElement = owner;
        }
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }
}
