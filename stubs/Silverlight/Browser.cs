// Stand-in for the Silverlight runtime's browser bridge, Blend's behaviours, automation peers, and the plug-in's side of the host.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace System.Windows.Browser
{
    public class ScriptObject { }

    public class HtmlWindow : ScriptObject
    {
        public void Navigate(Uri navigateToUri) { Navigate(navigateToUri, "_self"); }
        /// <summary>
        /// No page loads: the address is logged and raised through Plugin.Navigating, whereas
        /// Silverlight hands it to the browser to open.
        /// </summary>
        public ScriptObject Navigate(Uri navigateToUri, string target)
        {
            Silverlight.Hosting.Plugin.Navigate(navigateToUri, string.IsNullOrEmpty(target) ? "_self" : target);
            return null;
        }
        /// <summary>
        /// The script is only logged, never run, and null comes back, whereas Silverlight runs it
        /// in the page and returns its result.
        /// </summary>
        public object Eval(string code) { Silverlight.Hosting.Plugin.Report("script: " + code); return null; }
        /// <summary>
        /// Logs the constructor call with its arguments quoted and returns null, instead of
        /// creating a script object in the page as Silverlight does.
        /// </summary>
        public ScriptObject CreateInstance(string typeName, params object[] args)
        {
            Silverlight.Hosting.Plugin.Report("script call: " + typeName + "(" + string.Join(", ", args.Select(a => "\"" + a + "\"")) + ")");
            return null;
        }
    }

    /// <summary>The page's cookies, kept as a browser keeps them: one value per name, dropped when they expire.</summary>
    public class HtmlDocument : ScriptObject
    {
        public string Cookies
        {
            get { lock (Silverlight.Hosting.Plugin.Cookies) return string.Join("; ", Silverlight.Hosting.Plugin.Cookies.Select(c => c.Key + "=" + c.Value)); }
        }

        public void SetProperty(string name, object value)
        {
            // Only the cookie name is handled and any other name is ignored, whereas Silverlight
            // sets any property of the page's document.
            if (name != "cookie") return;
            var parts = ("" + value).Split(';');
            var kv = parts[0].Split(new[] { '=' }, 2);
            var expires = parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2)).FirstOrDefault(p => p[0].Trim().ToLower() == "expires");
            lock (Silverlight.Hosting.Plugin.Cookies)
            {
                if (expires != null && DateTime.Parse(expires[1]) < DateTime.Now) Silverlight.Hosting.Plugin.Cookies.Remove(kv[0].Trim());
                else Silverlight.Hosting.Plugin.Cookies[kv[0].Trim()] = kv.Length > 1 ? kv[1] : "";
            }
        }
    }

    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
        public static HtmlDocument Document { get; } = new HtmlDocument();
    }

    public static class HttpUtility
    {
        public static string HtmlEncode(string s) { return WebUtility.HtmlEncode(s); }
        public static string HtmlDecode(string s) { return WebUtility.HtmlDecode(s); }
        public static string UrlDecode(string s) { return WebUtility.UrlDecode(s); }
    }
}

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        protected DependencyObject AssociatedObjectBase { get; private set; }
        public void Attach(DependencyObject obj) { AssociatedObjectBase = obj; OnAttached(); }
        public void Detach() { OnDetaching(); AssociatedObjectBase = null; }
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get { return (T)AssociatedObjectBase; } }
    }

    public class BehaviorCollection : Collection<Behavior>
    {
        readonly DependencyObject _owner;
        internal BehaviorCollection(DependencyObject owner) { _owner = owner; }
        protected override void InsertItem(int index, Behavior item) { base.InsertItem(index, item); item.Attach(_owner); }
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), null);
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var b = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (b == null) obj.SetValue(BehaviorsProperty, b = new BehaviorCollection(obj));
            return b;
        }
    }
}

namespace System.Windows.Automation
{
    public enum ScrollAmount { LargeDecrement, SmallDecrement, NoAmount, LargeIncrement, SmallIncrement }
    public enum PatternInterface { Scroll }
}

namespace System.Windows.Automation.Provider
{
    public interface IScrollProvider
    {
        bool VerticallyScrollable { get; }
        double VerticalScrollPercent { get; }
        void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount);
    }
}

namespace System.Windows.Automation.Peers
{
    public abstract class AutomationPeer
    {
        public virtual object GetPattern(PatternInterface patternInterface) { return null; }
    }

    /// <summary>A list's peer scrolls it one item per small step; other elements have no scroll pattern.</summary>
    public class FrameworkElementAutomationPeer : AutomationPeer, IScrollProvider
    {
        static readonly DependencyProperty PeerProperty = DependencyProperty.RegisterAttached("Peer", typeof(AutomationPeer), typeof(FrameworkElementAutomationPeer), null);
        readonly FrameworkElement _owner;
        FrameworkElementAutomationPeer(FrameworkElement owner) { _owner = owner; }

        public static AutomationPeer FromElement(UIElement element) { return (AutomationPeer)element.GetValue(PeerProperty); }
        public static AutomationPeer CreatePeerForElement(UIElement element)
        {
            var peer = new FrameworkElementAutomationPeer((FrameworkElement)element);
            element.SetValue(PeerProperty, peer);
            return peer;
        }

        public override object GetPattern(PatternInterface patternInterface) { return _owner is ListBox ? this : null; }

        ListBox List { get { return (ListBox)_owner; } }
        public bool VerticallyScrollable { get { return List.Items.Count > 1; } }
        public double VerticalScrollPercent { get { return VerticallyScrollable ? 100.0 * List.FirstVisible / (List.Items.Count - 1) : 0; } }
        public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
        {
            // Only small steps move the list, one item at a time; large steps and horizontal
            // amounts leave it where it is, whereas a Silverlight list scrolls by a page on a
            // large step.
            int step = verticalAmount == ScrollAmount.SmallIncrement ? 1 : verticalAmount == ScrollAmount.SmallDecrement ? -1 : 0;
            List.FirstVisible = Math.Max(0, Math.Min(List.Items.Count - 1, List.FirstVisible + step));
        }
    }
}

namespace Silverlight.Hosting
{
    /// <summary>The plug-in's side of the host: the page address and fragment, cookies, open child windows, and what it hands to the browser.</summary>
    public static class Plugin
    {
        public static readonly List<ChildWindow> Windows = new List<ChildWindow>();
        public static readonly Dictionary<string, string> Cookies = new Dictionary<string, string>();
        public static readonly List<string> Log = new List<string>();
        public static string Fragment;
        /// <summary>Raised with the address and target window when the app navigates the browser.</summary>
        public static event Action<Uri, string> Navigating;

        public static void Report(string line) { lock (Log) Log.Add(line); }

        internal static void Navigate(Uri uri, string target)
        {
            Report((target == "_blank" ? "new window: " : "page opened: ") + uri);
            if (Navigating != null) Navigating(uri, target);
        }

        public static void Start(Application app, IDictionary<string, string> initParams)
        {
            app.RaiseStartup(initParams);
        }
    }
}
