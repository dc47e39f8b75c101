// Stand-in for the web browser with the Silverlight plug-in: one opening of an app, driven by typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Silverlight.Hosting;

namespace Browser
{
    public sealed class Session
    {
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        string _page;
        int _logged;

        /// <summary>Set when the browser came back to the app's own page: the address to open it at again.</summary>
        public string Reopen { get; private set; }

        public string Cookies { get { return HtmlPage.Document.Cookies; } }

        public void Open(string assemblyPath, string address, string initParams, string cookies)
        {
            int hash = address.IndexOf('#');
            _page = hash < 0 ? address : address.Substring(0, hash);
            Plugin.Fragment = hash < 0 ? null : address.Substring(hash + 1);
            foreach (var c in cookies.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries))
                HtmlPage.Document.SetProperty("cookie", c);
            Plugin.Navigating += Navigating;
            var asm = AssemblyLoadContext.GetLoadContext(GetType().Assembly).LoadFromAssemblyPath(assemblyPath);
            var appType = asm.GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
            var param = initParams.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1].Trim() : "");
            Ui(() => { Plugin.Start((Application)Activator.CreateInstance(appType), param); return 0; });
            Plugin.Report("opened " + asm.GetName().Name + " at " + address);
        }

        public void Close() { Plugin.Navigating -= Navigating; Deployment.Current.Dispatcher.Shutdown(); }

        static T Ui<T>(Func<T> f) { return Deployment.Current.Dispatcher.Invoke(f); }

        /// <summary>The app's own page comes back as a reopening; an address off the app's site is fetched as a browser would.</summary>
        void Navigating(Uri uri, string target)
        {
            if (uri.IsAbsoluteUri && uri.Host == new Uri(_page).Host)
            {
                // Only a same-window navigation to the app's own page reopens the app. Other
                // addresses on the app's host, and other targets, are dropped here rather than
                // opened as a browser would.
                if (target == "_self" && uri.OriginalString.StartsWith(_page)) Reopen = uri.OriginalString;
                return;
            }
            if (!uri.IsAbsoluteUri || !uri.Scheme.StartsWith("http")) return;
            try
            {
                // Off-site pages are fetched, but only their status and redirect target are
                // reported; they are never shown. Redirects are followed by hand, and only for
                // _self, because the client does not follow them.
                var r = Http.GetAsync(uri).Result;
                Plugin.Report("  answered " + (int)r.StatusCode + (r.Headers.Location != null ? " -> " + r.Headers.Location : ""));
                if (r.Headers.Location != null && target == "_self")
                    Navigating(r.Headers.Location, target);
            }
            catch (Exception e) { Plugin.Report("  failed: " + e.GetBaseException().Message); }
        }

        public string Execute(string command)
        {
            var words = command.Split(new[] { ' ' }, 3);
            string verb = words[0], name = words.Length > 1 ? words[1] : null, rest = words.Length > 2 ? words[2] : "";
            if (verb is "click" or "down" or "up" or "enter" or "leave" or "move" && rest != "") { name += " " + rest; rest = ""; }
            var output = new StringBuilder();
            if (verb == "wait") Thread.Sleep(int.Parse(name ?? "1000"));
            else if (verb == "show") output.Append(Ui(Show));
            else if (verb == "go") Ui(() => Frames().First().Navigate(new Uri(name, UriKind.Relative)));
            else Ui(() => { Act(verb, name == null ? null : Find(name), rest); return 0; });
            // A fixed 50 ms pause gives the command's reports time to reach the log; reports that
            // arrive later appear with the next command's output.
            Thread.Sleep(50);
            lock (Plugin.Log)
            {
                output.Insert(0, string.Concat(Plugin.Log.Skip(_logged).Select(line => line + "\n")));
                _logged = Plugin.Log.Count;
            }
            return output.ToString();
        }

        static void Act(string verb, FrameworkElement e, string arg)
        {
            switch (verb)
            {
                case "click":
                    if (e is ButtonBase b) { b.PerformClick(); return; }
                    // Elements other than buttons get only a bare mouse down and up with no
                    // position, unlike a real click at a point.
                    e.RaiseMouseDown(); e.RaiseMouseUp(); return;
                case "down": e.RaiseMouseDown(); return;
                case "up": e.RaiseMouseUp(); return;
                case "enter": e.RaiseMouseEnter(); return;
                case "leave": e.RaiseMouseLeave(); return;
                case "move": e.RaiseMouseMove(); return;
                case "wheel": e.RaiseWheel(int.Parse(arg == "" ? "-120" : arg)); return;
                case "type":
                    var box = (TextBox)e;
                    box.Focus();
                    box.Text = "";
                    // Typing sets Text one character at a time and raises only KeyUp for each,
                    // whereas a real keyboard also raises KeyDown. Characters other than letters,
                    // digits and space give Key.Unknown.
                    foreach (char c in arg) { box.Text += c; e.RaiseKeyUp(ToKey(c)); }
                    return;
                case "key":
                    var key = (Key)Enum.Parse(typeof(Key), arg, true);
                    e.RaiseKeyDown(key); e.RaiseKeyUp(key); return;
                case "select":
                    var list = (Selector)e;
                    int index;
                    list.SelectedIndex = int.TryParse(arg, out index) ? index
                        : list.Items.Cast<object>().ToList().FindIndex(i => Text(i) == arg);
                    return;
                case "slide": ((RangeBase)e).Value = double.Parse(arg, CultureInfo.InvariantCulture); return;
                case "date": ((DatePicker)e).SelectedDate = DateTime.ParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture); return;
                default: throw new ArgumentException("unknown command " + verb);
            }
        }

        static Key ToKey(char c)
        {
            if (char.IsLetter(c)) return (Key)Enum.Parse(typeof(Key), char.ToUpperInvariant(c).ToString());
            if (char.IsDigit(c)) return (Key)Enum.Parse(typeof(Key), "D" + c);
            return c == ' ' ? Key.Space : Key.Unknown;
        }

        static IEnumerable<UIElement> Roots()
        {
            return new[] { Application.Current.RootVisual }.Concat(Plugin.Windows).Where(r => r != null);
        }

        static IEnumerable<Frame> Frames() { return Roots().SelectMany(r => r.SelfAndDescendants()).OfType<Frame>(); }

        /// <summary>The shown element with that name, or else the shown button or text with that text; "outer/name" looks inside the shown element outer.</summary>
        static FrameworkElement Find(string name)
        {
            int slash = name.LastIndexOf('/');
            var shown = (slash < 0 ? Roots() : new UIElement[] { Find(name.Substring(0, slash)) }).SelectMany(Visible).OfType<FrameworkElement>().ToList();
            name = name.Substring(slash + 1);
            var e = shown.FirstOrDefault(x => x.Name == name) ?? (FrameworkElement)shown.OfType<ContentControl>().FirstOrDefault(x => Text(x.Content) == name)
                ?? shown.OfType<TextBlock>().FirstOrDefault(x => x.Text == name);
            if (e == null) throw new ArgumentException("nothing shown is called " + name);
            return e;
        }

        static IEnumerable<UIElement> Visible(UIElement e)
        {
            // An element counts as shown only by its own and its ancestors' Visibility and
            // Opacity, not by clipping or by being covered.
            if (e.Visibility != Visibility.Visible || e.Opacity <= 0) yield break;
            yield return e;
            foreach (var c in e.LogicalChildren.ToList())
                foreach (var d in Visible(c)) yield return d;
        }

        static string Text(object o)
        {
            if (o is ContentControl cc) return Text(cc.Content);
            if (o is TextBlock t) return t.Text;
            return o is UIElement || o == null ? null : o.ToString();
        }

        /// <summary>What a person sees: the address, then each shown element that carries text, a value or an image.</summary>
        string Show()
        {
            var sb = new StringBuilder("address: " + _page + (Plugin.Fragment == null ? "" : "#" + Plugin.Fragment) + "\n");
            if (Application.Current.Host.Content.IsFullScreen) sb.Append("full screen\n");
            foreach (var root in Roots())
            {
                if (root is ChildWindow w) sb.Append("window " + (w.Title ?? w.GetType().Name) + ":\n");
                foreach (var e in Visible(root))
                {
                    string what = Describe(e);
                    if (what != null) sb.Append("  " + e.GetType().Name + ((e as FrameworkElement)?.Name is string n ? " " + n : "") + ": " + what + "\n");
                }
            }
            return sb.ToString();
        }

        static string Describe(UIElement e)
        {
            switch (e)
            {
                case TextBlock t: return t.Text.Length > 0 ? t.Text : null;
                case TextBox t: return "[" + t.Text + "]";
                case Image i: return (i.Source as BitmapImage)?.UriSource?.OriginalString;
                case HyperlinkButton h: return Text(h.Content) + (h.NavigateUri != null ? " -> " + h.NavigateUri.OriginalString : "");
                case ListBox l when l.Items.Count > 0: return (l.SelectedItem == null ? "(none)" : Text(l.SelectedItem)) + ", first shown "
                    + l.LogicalChildren.ElementAt(Math.Min(l.FirstVisible, l.Items.Count - 1)).SelfAndDescendants().OfType<TextBlock>().Select(t => t.Text).FirstOrDefault();
                case Selector s: return s.SelectedItem == null ? "(none)" : Text(s.SelectedItem);
                case RangeBase r: return r.Value.ToString(CultureInfo.InvariantCulture);
                case DatePicker d: return d.SelectedDate?.ToString("yyyy-MM-dd") ?? "(no date)";
                case ScrollViewer v: return "offset " + v.VerticalOffset.ToString(CultureInfo.InvariantCulture) + " of " + v.ScrollableHeight.ToString(CultureInfo.InvariantCulture);
                case ContentControl c: return Text(c.Content) is string label && label.Length > 0 ? "[" + label + "]" : null;
                default: return null;
            }
        }
    }
}
