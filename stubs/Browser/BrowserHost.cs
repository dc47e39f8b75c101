// Stand-in for the web browser with the Silverlight plug-in: opens an app assembly, runs typed commands, prints what a person would see.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;

namespace Browser
{
    /// <summary>
    /// The browser window: each opening of the app gets its own load context, as a fresh plug-in would, and the
    /// window keeps the cookies across openings (a sign-in that redirects back to the app's page reopens it).
    /// </summary>
    public sealed class BrowserHost : IDisposable
    {
        static readonly string Dir = Path.GetDirectoryName(typeof(BrowserHost).Assembly.Location);
        readonly string _app, _initParams;
        AssemblyLoadContext _context;
        dynamic _session;
        string _cookies = "";

        /// <param name="app">the app assembly, SLPhotos or SLPhotos.Recent</param>
        /// <param name="address">the host page's address, with the #fragment to open at</param>
        /// <param name="initParams">the plug-in's initParams, as "uid=...,mode=..."</param>
        /// <param name="cookies">the page's cookies at the start, as "name=value; name=value"</param>
        public BrowserHost(string app, string address, string initParams = "", string cookies = "")
        {
            _app = app;
            _initParams = initParams;
            _cookies = cookies;
            Open(address);
        }

        void Open(string address)
        {
            if (_session != null) { _cookies = _session.Cookies; _session.Close(); _context.Unload(); }
            _context = new PluginContext();
            _session = Activator.CreateInstance(_context.LoadFromAssemblyPath(Path.Combine(Dir, "Browser.dll")).GetType("Browser.Session"));
            _session.Open(Path.Combine(Dir, _app + ".dll"), address, _initParams, _cookies);
        }

        /// <summary>The page's cookies now, as "name=value; name=value".</summary>
        public string Cookies { get { return _session.Cookies; } }

        /// <summary>Runs one typed command and answers what it printed, reopening the app when the page came back to it.</summary>
        public string Run(string command)
        {
            string output = _session.Execute(command);
            string reopen = _session.Reopen;
            if (reopen != null)
            {
                Open(reopen);
                output += "app reopened at " + reopen + "\n";
            }
            return output;
        }

        /// <summary>Shows the page until the condition holds on what it shows, or the time is up; answers the last view.</summary>
        public string WaitFor(Func<string, bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            string view;
            while (!condition(view = Run("show")) && DateTime.Now < end) Thread.Sleep(100);
            return view;
        }

        public void Dispose() { _session.Close(); _context.Unload(); }

        sealed class PluginContext : AssemblyLoadContext
        {
            public PluginContext() : base(true) { }
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(Dir, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Browser APP ADDRESS [INITPARAMS]   (APP is SLPhotos or SLPhotos.Recent)");
                return;
            }
            using (var browser = new BrowserHost(args[0], args[1], args.Length > 2 ? args[2] : ""))
            {
                Console.Write(browser.Run("wait 1500"));
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    if (line.Trim().Length > 0)
                        try { Console.Write(browser.Run(line.Trim())); }
                        catch (Exception e) { Console.WriteLine("error: " + e.GetBaseException().Message); }
            }
        }
    }
}
