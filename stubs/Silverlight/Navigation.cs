// Stand-in for the Silverlight navigation framework: Frame, Page, UriMapper, query strings and cached pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Navigation
{
    public enum NavigationCacheMode { Disabled, Required, Enabled }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; internal set; }
    }

    public sealed class NavigationService
    {
        readonly Controls.Frame _frame;
        internal NavigationService(Controls.Frame frame) { _frame = frame; }
        public bool Navigate(Uri source) { return _frame.Navigate(source); }
    }

    public class UriMapping
    {
        public Uri Uri { get; set; }
        public Uri MappedUri { get; set; }

        /// <summary>Matches the pattern's {name} parts (any text but '/') and puts their values into MappedUri.</summary>
        public Uri MapUri(Uri uri)
        {
            var names = new List<string>();
            var pattern = "^" + Regex.Replace(Regex.Escape(Uri.OriginalString), @"\\\{(\w+)}", m => { names.Add(m.Groups[1].Value); return "([^/]+)"; }) + "$";
            var match = Regex.Match(uri.OriginalString, pattern);
            if (!match.Success) return null;
            string mapped = MappedUri.OriginalString;
            for (int i = 0; i < names.Count; i++) mapped = mapped.Replace("{" + names[i] + "}", match.Groups[i + 1].Value);
            return new Uri(mapped, UriKind.Relative);
        }
    }

    [ContentProperty("UriMappings")]
    public class UriMapper
    {
        public List<UriMapping> UriMappings { get; } = new List<UriMapping>();
        public Uri MapUri(Uri uri)
        {
            return UriMappings.Select(m => m.MapUri(uri)).FirstOrDefault(u => u != null) ?? uri;
        }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public string Title { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public NavigationCacheMode NavigationCacheMode { get; set; }
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
    }

    /// <summary>Maps each address through its UriMapper, creates (or reuses a cached) Page from the mapped XAML, and shows it.</summary>
    public class Frame : ContentControl
    {
        readonly Dictionary<Type, Page> _cache = new Dictionary<Type, Page>();
        bool _started;

        public Frame()
        {
            Loaded += (s, e) =>
            {
                if (_started) return;
                _started = true;
                var start = string.IsNullOrEmpty(Silverlight.Hosting.Plugin.Fragment) ? Source : new Uri(Silverlight.Hosting.Plugin.Fragment, UriKind.Relative);
                if (start != null) Navigate(start);
            };
        }

        public Uri Source { get; set; }
        public UriMapper UriMapper { get; set; }
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            // This always returns true and shows the page later on the dispatcher. No Navigating
            // event is raised, and nothing can cancel the navigation, unlike Silverlight's Frame.
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(source));
            return true;
        }

        void Show(Uri original)
        {
            string text = original.OriginalString, query = "";
            int q = text.IndexOf('?');
            if (q >= 0) { query = text.Substring(q + 1); text = text.Substring(0, q); }
            var mapped = UriMapper == null ? new Uri(text, UriKind.Relative) : UriMapper.MapUri(new Uri(text, UriKind.Relative));
            string path = mapped.OriginalString;
            q = path.IndexOf('?');
            if (q >= 0) { query = path.Substring(q + 1) + (query.Length > 0 ? "&" + query : ""); path = path.Substring(0, q); }
            Page page;
            try
            {
                XElement root;
                using (var s = XamlLoader.OpenResource(new Uri(path, UriKind.Relative))) root = XElement.Load(s);
                var type = Application.Current.GetType().Assembly.GetType((string)root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")), true);
                if (!_cache.TryGetValue(type, out page))
                {
                    page = (Page)Activator.CreateInstance(type);
                    // Enabled pages are cached here without limit, the same as Required pages;
                    // Silverlight keeps Enabled pages only up to the frame's CacheSize.
                    if (page.NavigationCacheMode != NavigationCacheMode.Disabled) _cache[type] = page;
                }
            }
            catch (Exception)
            {
                var args = new NavigationFailedEventArgs();
                if (NavigationFailed != null) NavigationFailed(this, args);
                if (!args.Handled) throw;
                return;
            }
            var qs = new Dictionary<string, string>();
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                qs[Browser.HttpUtility.UrlDecode(kv[0])] = kv.Length > 1 ? Browser.HttpUtility.UrlDecode(kv[1]) : "";
            }
            page.NavigationContext = new NavigationContext { QueryString = qs };
            page.NavigationService = new NavigationService(this);
            Silverlight.Hosting.Plugin.Fragment = original.OriginalString;
            Content = page;
            var done = new NavigationEventArgs(original);
            page.OnNavigatedTo(done);
            if (Navigated != null) Navigated(this, done);
        }
    }
}
