// Stand-in for the Silverlight runtime: the element tree, Loaded, routed mouse and key events, and the plain value types.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static bool operator ==(Thickness a, Thickness b) { return a.Equals(b); }
        public static bool operator !=(Thickness a, Thickness b) { return !a.Equals(b); }
        public override bool Equals(object o) { return o is Thickness t && t.Left == Left && t.Top == Top && t.Right == Right && t.Bottom == Bottom; }
        public override int GetHashCode() { return (Left + Top + Right + Bottom).GetHashCode(); }
    }

    public struct CornerRadius
    {
        /// <summary>
        /// Only TopLeft is set, and this stub has no other corners. Silverlight's CornerRadius has
        /// four corners, and this constructor sets all four to the value.
        /// </summary>
        public CornerRadius(double uniform) { TopLeft = uniform; }
        public double TopLeft { get; set; }
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class SizeChangedEventArgs : RoutedEventArgs { }
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    [Markup.ContentProperty("Setters")]
    public class Style
    {
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; } = new List<Setter>();
    }

    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        Uri _source;
        public Uri Source
        {
            get { return _source; }
            set { _source = value; Markup.XamlLoader.Load(this, value); }
        }
    }

    public class UIElement : DependencyObject
    {
        internal UIElement VisualParent;
        internal bool IsLoaded;
        Visibility _visibility;
        double _opacity = 1;

        public Visibility Visibility { get { return _visibility; } set { _visibility = value; } }
        public double Opacity { get { return _opacity; } set { _opacity = value; } }
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }
        public Projection Projection { get; set; }
        public Effect Effect { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown, MouseLeftButtonUp;
        public event MouseEventHandler MouseEnter, MouseLeave, MouseMove;
        public event MouseWheelEventHandler MouseWheel;
        public event KeyEventHandler KeyDown, KeyUp;
        public event RoutedEventHandler GotFocus;

        /// <summary>The children this element holds, for walking the tree.</summary>
        internal virtual IEnumerable<UIElement> LogicalChildren { get { return Enumerable.Empty<UIElement>(); } }

        internal IEnumerable<UIElement> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in LogicalChildren.ToList())
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        internal UIElement TreeRoot
        {
            get { var e = this; while (e.VisualParent != null) e = e.VisualParent; return e; }
        }

        internal bool IsLive
        {
            get
            {
                var r = TreeRoot;
                return Application.Current != null && (r == Application.Current.RootVisual || Silverlight.Hosting.Plugin.Windows.Contains(r));
            }
        }

        /// <summary>Sets the parent of a child taken in and raises Loaded (posted) when it joins the shown tree.</summary>
        internal void Adopt(object child)
        {
            var e = child as UIElement;
            if (e == null) return;
            e.VisualParent = this;
            TreeChanged(e);
        }

        internal static void Release(object child)
        {
            var e = child as UIElement;
            if (e == null) return;
            e.VisualParent = null;
            foreach (var d in e.SelfAndDescendants()) d.IsLoaded = false;
        }

        internal static void TreeChanged(UIElement e)
        {
            if (e == null) return;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (!e.IsLive) return;
                foreach (var d in e.SelfAndDescendants())
                    if (!d.IsLoaded && d.IsLive) { d.IsLoaded = true; (d as FrameworkElement)?.RaiseLoaded(); }
            });
        }

        /// <summary>
        /// This always raises GotFocus on this element alone and returns true. In Silverlight,
        /// Focus belongs to Control, and it returns false without raising anything when the control
        /// cannot take focus, for example when it is disabled or not visible.
        /// </summary>
        public bool Focus() { if (GotFocus != null) GotFocus(this, new RoutedEventArgs()); return true; }

        internal void RaiseMouseEnter() { if (MouseEnter != null) MouseEnter(this, new MouseEventArgs()); }
        internal void RaiseMouseLeave() { if (MouseLeave != null) MouseLeave(this, new MouseEventArgs()); }
        internal void RaiseMouseMove() { if (MouseMove != null) MouseMove(this, new MouseEventArgs()); }

        /// <summary>Mouse-button, wheel and key events bubble from the source up its parents until one handles them.</summary>
        internal static void Bubble(UIElement source, Func<UIElement, Delegate> handlers, RoutedEventArgs args)
        {
            for (var e = source; e != null; e = e.VisualParent)
            {
                var h = handlers(e);
                if (h != null) h.DynamicInvoke(e, args);
                if (args is IHandled hd && hd.Handled) return;
            }
        }

        internal void RaiseMouseDown() { Bubble(this, e => e.MouseLeftButtonDown, new MouseButtonEventArgs()); }
        internal void RaiseMouseUp() { Bubble(this, e => e.MouseLeftButtonUp, new MouseButtonEventArgs()); }
        internal void RaiseWheel(int delta) { Bubble(this, e => e.MouseWheel, new MouseWheelEventArgs { Delta = delta }); }
        internal void RaiseKeyDown(Key key) { Bubble(this, e => e.KeyDown, new KeyEventArgs { Key = key }); }
        internal void RaiseKeyUp(Key key) { Bubble(this, e => e.KeyUp, new KeyEventArgs { Key = key }); }
    }

    internal interface IHandled { bool Handled { get; } }


    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;
        Style _style;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        /// <summary>No layout runs here: the actual size is the size set, or 0.</summary>
        public double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public Cursor Cursor { get; set; }
        public object DataContext { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public Style Style
        {
            get { return _style; }
            set
            {
                _style = value;
                if (value != null)
                    foreach (var s in value.Setters) Markup.XamlLoader.SetProperty(this, s.Property, s.Value);
            }
        }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        internal void RaiseLoaded() { if (Loaded != null) Loaded(this, new RoutedEventArgs()); }

        /// <summary>Looks the name up in the XAML name scope this element belongs to.</summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var fe = e as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return binding.Attach(this, dp);
        }
    }


    public static class MessageBox
    {
        /// <summary>
        /// No dialog is shown and nothing waits for the user: the text goes to the host's report
        /// and the answer is always OK. Silverlight blocks until the user closes the box.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            Silverlight.Hosting.Plugin.Report("message box: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
    public enum MessageBoxResult { None, OK, Cancel }
}

namespace System.Windows.Data
{
    /// <summary>
    /// Only OneWay exists here; Silverlight also has OneTime and TwoWay.
    /// </summary>
    public enum BindingMode { OneWay }

    public class BindingExpression { }

    /// <summary>A OneWay binding: the target property follows the source's property named by Path.</summary>
    public class Binding
    {
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }

        internal BindingExpression Attach(DependencyObject target, DependencyProperty dp)
        {
            // Source must be set, because a null Source throws here, whereas Silverlight falls
            // back to the target's DataContext. Updates come only from the source's
            // PropertyValueChanged when it is a DependencyObject, not from INotifyPropertyChanged
            // as in Silverlight.
            var prop = Source.GetType().GetProperty(Path.Path);
            Action update = () => target.SetValue(dp, Convert.ChangeType(prop.GetValue(Source), dp.Type));
            update();
            var src = Source as DependencyObject;
            if (src != null)
                src.PropertyValueChanged += p => { if (p.Name == Path.Path) update(); };
            return new BindingExpression();
        }
    }
}

namespace System.Windows
{
    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }
}

namespace System.Windows.Input
{
    public enum Key { None, Back, Tab, Enter, Shift, Ctrl, Alt, Escape, Space, PageUp, PageDown, End, Home, Left, Up, Right, Down, Delete,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Unknown }

    [Flags] public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4 }

    public static class Keyboard
    {
        public static ModifierKeys Modifiers { get; internal set; }
    }

    public class MouseEventArgs : RoutedEventArgs { }

    public class MouseButtonEventArgs : MouseEventArgs, IHandled
    {
        public bool Handled { get; set; }
    }

    public class MouseWheelEventArgs : MouseEventArgs, IHandled
    {
        public int Delta { get; internal set; }
        public bool Handled { get; set; }
    }

    public class KeyEventArgs : RoutedEventArgs, IHandled
    {
        public Key Key { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public sealed class Cursor
    {
        internal string Name;
        public override string ToString() { return Name; }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor { Name = "Arrow" };
        public static Cursor Hand { get; } = new Cursor { Name = "Hand" };
        public static Cursor Wait { get; } = new Cursor { Name = "Wait" };
    }
}
