// Stand-in for the Silverlight runtime and its SDK/Toolkit controls: panels, content and item controls, text, buttons, child windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>A list of children whose parent is set as they come and go.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement _owner;
        internal UIElementCollection(UIElement owner) { _owner = owner; }
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); _owner.Adopt(item); }
        protected override void RemoveItem(int index) { UIElement.Release(this[index]); base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var c in this) UIElement.Release(c); base.ClearItems(); }
        protected override void SetItem(int index, UIElement item) { UIElement.Release(this[index]); base.SetItem(index, item); _owner.Adopt(item); }
    }

    public class Control : FrameworkElement
    {
        bool _enabled = true;
        public bool IsEnabled { get { return _enabled; } set { _enabled = value; } }
        public bool IsTabStop { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; } = 11;
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object _content;
        public object Content
        {
            get { return _content; }
            set { UIElement.Release(_content); _content = value; Adopt(value); }
        }
        internal override IEnumerable<UIElement> LogicalChildren { get { if (_content is UIElement e) yield return e; } }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        UIElement _content;
        public UIElement Content
        {
            get { return _content; }
            set { UIElement.Release(_content); _content = value; Adopt(value); }
        }
        internal override IEnumerable<UIElement> LogicalChildren { get { if (_content != null) yield return _content; } }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren { get { return Children; } }
    }

    public class StackPanel : Panel { public Orientation Orientation { get; set; } }

    /// <summary>The toolkit's WrapPanel.</summary>
    public class WrapPanel : Panel { public Orientation Orientation { get; set; } = Orientation.Horizontal; }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        internal static GridLength Parse(string s)
        {
            if (s == "Auto") return Auto;
            if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(s, Globalization.CultureInfo.InvariantCulture), GridUnitType.Pixel);
        }
    }

    public class RowDefinition { public GridLength Height { get; set; } }
    public class ColumnDefinition { public GridLength Width { get; set; } }

    public class Grid : Panel
    {
        static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public static void SetRow(FrameworkElement e, int v) { e.SetValue(RowProperty, v); }
        public static void SetColumn(FrameworkElement e, int v) { e.SetValue(ColumnProperty, v); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement _child;
        public UIElement Child
        {
            get { return _child; }
            set { UIElement.Release(_child); _child = value; Adopt(value); }
        }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Thickness Padding { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren { get { if (_child != null) yield return _child; } }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        string _text = "";
        /// <summary>The text set, or that of the Inlines (a LineBreak reads as a new line) when some were added.</summary>
        public string Text
        {
            get { return Inlines.Count == 0 ? _text : string.Concat(Inlines.Select(i => i is Documents.Run r ? r.Text : "\n")); }
            set { Inlines.Clear(); _text = value ?? ""; }
        }
        public List<Documents.Inline> Inlines { get; } = new List<Documents.Inline>();
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 11;
        public TextWrapping TextWrapping { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public Thickness Padding { get; set; }
    }

    public enum TextTrimming { None, WordEllipsis }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        string _text = "";
        public string Text
        {
            get { return _text; }
            set { _text = value ?? ""; if (TextChanged != null) TextChanged(this, new TextChangedEventArgs()); }
        }
        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public event TextChangedEventHandler TextChanged;
        /// <summary>
        /// Does nothing in this stub, which keeps no selection. Silverlight's TextBox selects all
        /// of its text.
        /// </summary>
        public void SelectAll() { }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public class MediaElement : FrameworkElement { }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        /// <summary>A relative address navigates the Frame that holds the link (or the app's first Frame); an absolute one goes to the browser.</summary>
        internal override void OnClick()
        {
            base.OnClick();
            if (NavigateUri == null) return;
            if (NavigateUri.IsAbsoluteUri) { Browser.HtmlPage.Window.Navigate(NavigateUri, TargetName); return; }
            UIElement e = this;
            while (e != null && !(e is Frame)) e = e.VisualParent;
            var frame = (Frame)e ?? Application.Current.RootVisual.SelfAndDescendants().OfType<Frame>().FirstOrDefault();
            if (frame != null) frame.Navigate(NavigateUri);
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class DataTemplate
    {
        internal Func<object, UIElement> Create;
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        IEnumerable _source;
        readonly List<UIElement> _containers = new List<UIElement>();
        public ItemsControl()
        {
            Items = new ObservableCollection<object>();
            Items.CollectionChanged += (s, e) => Refresh();
        }
        public ObservableCollection<object> Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }
        public IEnumerable ItemsSource
        {
            get { return _source; }
            set
            {
                // Setting a source copies its items into Items, replacing whatever Items held, and
                // every later change to the source rebuilds Items in full. Silverlight instead
                // throws when Items is not empty as ItemsSource is set, and does not let Items be
                // changed while a source is in use.
                if (_source is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                _source = value;
                if (value is INotifyCollectionChanged n) n.CollectionChanged += SourceChanged;
                SourceChanged(null, null);
            }
        }

        void SourceChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            Items.Clear();
            if (_source != null) foreach (var i in _source) Items.Add(i);
        }

        /// <summary>Each item is shown as itself when it is an element, else through the ItemTemplate with the item as DataContext.</summary>
        void Refresh()
        {
            foreach (var c in _containers) UIElement.Release(c);
            _containers.Clear();
            foreach (var item in Items)
            {
                var el = item as UIElement;
                if (el == null)
                {
                    el = ItemTemplate != null ? ItemTemplate.Create(item) : new TextBlock { Text = "" + item };
                    ((FrameworkElement)el).DataContext = item;
                }
                _containers.Add(el);
                Adopt(el);
            }
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged() { }
        internal override IEnumerable<UIElement> LogicalChildren { get { return _containers; } }
    }

    /// <summary>Checking one, by a click or in code, unchecks the other radio buttons of its panel; a click always checks.</summary>
    public class RadioButton : ToggleButton
    {
        internal override void OnChecked() { if (VisualParent is Panel p) foreach (var r in p.Children.OfType<RadioButton>()) if (r != this) r.IsChecked = false; }
        internal override void OnClick() { IsChecked = false; base.OnClick(); }
    }

    public class ComboBoxItem : ContentControl { }

    public class ComboBox : Selector { }

    public class ListBox : Selector
    {
        internal int FirstVisible;
        /// <summary>
        /// Does nothing in this stub. Silverlight's ListBox scrolls so that the given item comes
        /// into view.
        /// </summary>
        public void ScrollIntoView(object item) { }
    }

    public class Slider : RangeBase
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
        /// <summary>No layout runs here: the items shown in the content's panels stand one under another, each as tall as the
        /// tallest height set in it, and what of them passes the viewer's own height can be scrolled.</summary>
        public double ScrollableHeight { get { return Math.Max(0, Items(Content as UIElement).Sum(i => i.SelfAndDescendants().OfType<FrameworkElement>().Max(e => e.ActualHeight)) - ActualHeight); } }
        static IEnumerable<UIElement> Items(UIElement e)
        {
            return e == null || e.Visibility != Visibility.Visible ? Enumerable.Empty<UIElement>() : e is Panel p ? p.Children.SelectMany(Items) : new[] { e };
        }
        /// <summary>
        /// In this stub it can be set and is 0 unless set, so ScrollToHorizontalOffset keeps
        /// HorizontalOffset at 0 by default. In Silverlight it is read-only and comes from layout.
        /// </summary>
        public double ScrollableWidth { get; set; }
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = Math.Max(0, Math.Min(offset, ScrollableHeight)); }
        public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = Math.Max(0, Math.Min(offset, ScrollableWidth)); }
    }

    /// <summary>The toolkit's ScrollViewer extensions.</summary>
    public static class ScrollViewerExtensions
    {
        public static void ScrollToTop(this ScrollViewer viewer) { viewer.ScrollToVerticalOffset(0); }
        /// <summary>
        /// Does nothing in this stub. The toolkit's extension scrolls the viewer over the given
        /// duration until the element, with its margins, is in view.
        /// </summary>
        public static void ScrollIntoView(this ScrollViewer viewer, FrameworkElement element, double horizontalMargin, double verticalMargin, Duration duration) { }
    }

    /// <summary>The SDK's DatePicker.</summary>
    public class DatePicker : Control
    {
        DateTime? _date;
        public DateTime? SelectedDate
        {
            get { return _date; }
            set
            {
                if (value > DisplayDateEnd) throw new ArgumentOutOfRangeException("value", "SelectedDate value is not valid.");
                var old = _date; _date = value;
                if (old != value && SelectedDateChanged != null)
                    SelectedDateChanged(this, new SelectionChangedEventArgs(new List<object> { old }, new List<object> { value }));
            }
        }
        public DateTime? DisplayDateEnd { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectedDateChanged;
    }

    public static class ToolTipService
    {
        static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);
        /// <summary>
        /// Only stores the value in this stub. Silverlight also sets up a tooltip that shows the
        /// value when the pointer rests on the element.
        /// </summary>
        public static void SetToolTip(DependencyObject element, object value) { element.SetValue(ToolTipProperty, value); }
    }

    /// <summary>The SDK's ChildWindow: Show opens it in the host, setting DialogResult closes it.</summary>
    public class ChildWindow : ContentControl
    {
        bool? _result;
        public object Title { get; set; }
        public event EventHandler Closed;
        public bool? DialogResult
        {
            get { return _result; }
            set { _result = value; Close(); }
        }
        public void Show()
        {
            Silverlight.Hosting.Plugin.Windows.Add(this);
            Silverlight.Hosting.Plugin.Report("window opened: " + (Title ?? GetType().Name));
            UIElement.TreeChanged(this);
        }
        public void Close()
        {
            if (!Silverlight.Hosting.Plugin.Windows.Remove(this)) return;
            UIElement.Release(this);
            Silverlight.Hosting.Plugin.Report("window closed: " + (Title ?? GetType().Name) + " (" + _result + ")");
            if (Closed != null) Closed(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal virtual void OnClick() { if (Click != null) Click(this, new RoutedEventArgs()); }
        internal void PerformClick() { if (IsEnabled) OnClick(); }
    }


    public class ToggleButton : ButtonBase
    {
        bool? _checked = false;
        public bool? IsChecked { get { return _checked; } set { _checked = value; if (value == true) OnChecked(); } }
        internal virtual void OnChecked() { }
        internal override void OnClick() { IsChecked = !(IsChecked ?? false); base.OnClick(); }
    }

    public class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).OnValueChanged((double)e.OldValue, (double)e.NewValue)));
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); }
        }
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
        void OnValueChanged(double oldValue, double newValue)
        {
            if (ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
        }
    }

    public class Selector : ItemsControl
    {
        int _index = -1;
        public event SelectionChangedEventHandler SelectionChanged;
        public int SelectedIndex
        {
            get { return _index; }
            set
            {
                if (value == _index) return;
                var old = SelectedItem;
                _index = value;
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new List<object>() : new List<object> { old },
                        SelectedItem == null ? new List<object>() : new List<object> { SelectedItem }));
            }
        }
        public object SelectedItem
        {
            get { return _index >= 0 && _index < Items.Count ? Items[_index] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }
        /// <summary>An index set before the items come (as XAML does) waits for them; emptying the list clears it.</summary>
        internal override void OnItemsChanged() { if (Items.Count == 0) _index = -1; }
    }
}

namespace System.Windows.Documents
{
    public sealed class Run : Inline { public string Text { get; set; } }
    public sealed class LineBreak : Inline { }
}
