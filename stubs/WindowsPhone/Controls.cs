/*
 * Stand-in of the phone's Silverlight controls (System.Windows.Controls): panels, text, buttons and
 * the items controls with their containers and selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public enum SelectionMode { Single, Multiple, Extended }

    /// <summary>A list of child elements that sets their parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            if (item is FrameworkElement fe) fe.ParentElement = owner;
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        public Brush Background { get; set; }

        internal override IEnumerable<FrameworkElement> Below { get { return Children.OfType<FrameworkElement>(); } }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }

        public Brush BorderBrush { get; set; }

        public Brush Foreground { get; set; }

        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// This stub never moves focus and always returns true, while the Silverlight Control.Focus
        /// moves focus to the control and returns false when the control cannot take it.
        /// </summary>
        public bool Focus()
        {
            return true;
        }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                if (value is FrameworkElement fe) fe.ParentElement = this;
            }
        }

        internal override IEnumerable<FrameworkElement> Below
        {
            get { return content is FrameworkElement fe ? new[] { fe } : Enumerable.Empty<FrameworkElement>(); }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void RaiseTap()
        {
            base.RaiseTap();
            if (IsEnabled) Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";

        public TextDecorationCollection TextDecorations { get; set; }

        public Brush Foreground { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    /// <summary>Setting Text raises TextChanged and puts the caret at the end.</summary>
    public class TextBox : Control
    {
        private string text = "";

        public string Text
        {
            get { return text; }
            set
            {
                string old = text;
                text = value ?? "";
                SelectionStart = text.Length;
                if (old != text) TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }

        public int SelectionStart { get; set; }

        public event TextChangedEventHandler TextChanged;
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public sealed class ItemCollection : List<object>
    {
    }

    public sealed class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            int index = owner.Items.IndexOf(item);
            // Every item in Items has a container here, because Refresh builds one for each item.
            // In Silverlight, a virtualizing list gives null for an item whose container has not
            // been created.
            return index < 0 ? null : owner.Containers[index];
        }
    }

    /// <summary>
    /// Shows its items (from ItemsSource, else those added to Items) each in a container made from
    /// the ItemTemplate, with the item as the container's data context.
    /// </summary>
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        private bool fromSource;
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();

        public ItemsControl()
        {
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        /// <summary>
        /// Items added to this list directly get no container until Refresh runs, which happens
        /// only when ItemsSource is set or the source raises CollectionChanged. In Silverlight, a
        /// change to Items shows in the control at once.
        /// </summary>
        public ItemCollection Items { get; } = new ItemCollection();

        public DataTemplate ItemTemplate { get; set; }

        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newSource) newSource.CollectionChanged += SourceChanged;
                Refresh();
            }
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>Items of the source that are gone are dropped from the selection.</summary>
        internal void Refresh()
        {
            if (itemsSource != null || fromSource)
            {
                Items.Clear();
                if (itemsSource != null) Items.AddRange(itemsSource.Cast<object>());
                fromSource = itemsSource != null;
            }
            Containers.Clear();
            foreach (object item in Items)
            {
                FrameworkElement container = item as FrameworkElement ?? MakeContainer(item);
                container.ParentElement = this;
                Containers.Add(container);
            }
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged()
        {
        }

        internal virtual FrameworkElement MakeContainer(object item)
        {
            return new ContentControl { DataContext = item, Content = ItemTemplate != null ? ItemTemplate.Create(item) : item };
        }

        internal override IEnumerable<FrameworkElement> Below { get { return Containers; } }
    }

    public class Selector : ItemsControl
    {
        public event SelectionChangedEventHandler SelectionChanged;

        internal void RaiseSelectionChanged(IList removed, IList added)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed, added) { OriginalSource = this });
        }
    }

    public class ListBoxItem : ContentControl
    {
        internal ListBox Owner;
        internal object Item;

        public bool IsSelected
        {
            get { return Owner.SelectedItems.Contains(Item); }
            set
            {
                if (value && !IsSelected) Owner.SelectedItems.Add(Item);
                if (!value && IsSelected) Owner.SelectedItems.Remove(Item);
            }
        }
    }

    /// <summary>The selected items; each change raises the list's SelectionChanged.</summary>
    internal sealed class SelectedItemCollection : Collection<object>
    {
        private readonly ListBox owner;

        public SelectedItemCollection(ListBox owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, object item)
        {
            if (Contains(item)) return;
            var removed = new List<object>();
            if (owner.SelectionMode == SelectionMode.Single)
            {
                removed.AddRange(this);
                base.ClearItems();
                index = 0;
            }
            base.InsertItem(index, item);
            owner.RaiseSelectionChanged(removed, new List<object> { item });
        }

        protected override void RemoveItem(int index)
        {
            object item = this[index];
            base.RemoveItem(index);
            owner.RaiseSelectionChanged(new List<object> { item }, new List<object>());
        }

        protected override void ClearItems()
        {
            var removed = this.ToList();
            base.ClearItems();
            if (removed.Count > 0) owner.RaiseSelectionChanged(removed, new List<object>());
        }

        internal void AddAll(IEnumerable<object> items)
        {
            var added = items.Where(i => !Contains(i)).ToList();
            foreach (object item in added) base.InsertItem(Count, item);
            if (added.Count > 0) owner.RaiseSelectionChanged(new List<object>(), added);
        }
    }

    public class ListBox : Selector
    {
        private readonly SelectedItemCollection selectedItems;

        public ListBox()
        {
            selectedItems = new SelectedItemCollection(this);
        }

        public SelectionMode SelectionMode { get; set; }

        public IList SelectedItems { get { return selectedItems; } }

        public object SelectedItem
        {
            get { return selectedItems.Count > 0 ? selectedItems[0] : null; }
            set
            {
                if (value == null) selectedItems.Clear();
                else if (!selectedItems.Contains(value)) selectedItems.Add(value);
            }
        }

        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); }
            set { SelectedItem = value < 0 ? null : Items[value]; }
        }

        /// <summary>
        /// Even in Single mode this stub adds every item, so SelectedItems can end up holding
        /// several. The Silverlight ListBox throws InvalidOperationException from SelectAll when
        /// SelectionMode is Single.
        /// </summary>
        public void SelectAll()
        {
            selectedItems.AddAll(Items);
        }

        internal override FrameworkElement MakeContainer(object item)
        {
            return new ListBoxItem { Owner = this, Item = item, DataContext = item, Content = ItemTemplate != null ? ItemTemplate.Create(item) : item };
        }

        internal override void OnItemsChanged()
        {
            foreach (object gone in selectedItems.Where(i => !Items.Contains(i)).ToList()) selectedItems.Remove(gone);
        }
    }
}
