// Stand-in for the Silverlight runtime: dependency properties, binding, the application, its UI thread and timers.
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

[assembly: InternalsVisibleTo("SmoothStreaming")]
[assembly: InternalsVisibleTo("Browser")]
namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback callback) { Callback = callback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback callback) { DefaultValue = defaultValue; Callback = callback; }
        public object DefaultValue { get; private set; }
        internal PropertyChangedCallback Callback;
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public sealed class DependencyProperty
    {
        internal string Name; internal Type Type; internal PropertyMetadata Metadata;
        /// <summary>
        /// The owner type is not used and nothing is recorded, so each call gives a new property
        /// that stands alone. Silverlight registers the property under its owner type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, Type = propertyType, Metadata = typeMetadata };
        }
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }
        internal object Default
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null) return Metadata.DefaultValue;
                return Type.IsValueType ? Activator.CreateInstance(Type) : null;
            }
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        internal event Action<DependencyProperty> PropertyValueChanged;

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        public object GetValue(DependencyProperty dp)
        {
            object v;
            return _values.TryGetValue(dp, out v) ? v : dp.Default;
        }

        /// <summary>
        /// There is no check that the value fits the property's type. Silverlight rejects a value
        /// of the wrong type with an exception.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            _values[dp] = value;
            if (Equals(old, value)) return;
            if (dp.Metadata != null && dp.Metadata.Callback != null)
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs { OldValue = old, NewValue = value });
            if (PropertyValueChanged != null) PropertyValueChanged(dp);
        }
    }

    public class Deployment : DependencyObject
    {
        static Deployment _current;
        public static Deployment Current { get { return _current ?? (_current = new Deployment()); } }
        internal readonly Dispatcher UiDispatcher = new Dispatcher();
        public new Dispatcher Dispatcher { get { return UiDispatcher; } }
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class Content
    {
        bool _full;
        /// <summary>
        /// Any code can turn full screen on in this stub. Silverlight allows it only from a
        /// user-initiated event, such as a click or key press.
        /// </summary>
        public bool IsFullScreen { get { return _full; } set { _full = value; Silverlight.Hosting.Plugin.Report("full screen " + (value ? "on" : "off")); } }
    }

    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    public class Application
    {
        public static Application Current { get; private set; }
        UIElement _root;
        public Application() { Current = this; }
        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public SilverlightHost Host { get; } = new SilverlightHost();

        public UIElement RootVisual
        {
            get { return _root; }
            set { _root = value; UIElement.TreeChanged(value); }
        }

        internal void RaiseStartup(IDictionary<string, string> initParams)
        {
            if (Startup != null) Startup(this, new StartupEventArgs { InitParams = initParams });
        }

        internal bool RaiseUnhandled(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            if (UnhandledException != null) UnhandledException(this, args);
            return args.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.Load(component, resourceLocator);
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The single UI thread: a queue of work run in order, with a SynchronizationContext posting to it.</summary>
    public class Dispatcher
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        internal Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception e)
                {
                    if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    if (Application.Current == null || !Application.Current.RaiseUnhandled(e))
                        Silverlight.Hosting.Plugin.Report("error " + e);
                }
            }
        }

        public bool CheckAccess() { return Thread.CurrentThread == _thread; }

        public void BeginInvoke(Action a)
        {
            try { _queue.Add(a); } catch (InvalidOperationException) { }
        }

        public void BeginInvoke(Delegate d, params object[] args) { BeginInvoke(() => d.DynamicInvoke(args)); }

        /// <summary>Ends the UI thread when the host closes the app; later work is dropped.</summary>
        internal void Shutdown() { _queue.CompleteAdding(); }

        internal bool HasShutDown { get { return _queue.IsAddingCompleted; } }

        /// <summary>Runs the function on the UI thread and waits for its result (used by the host).</summary>
        internal T Invoke<T>(Func<T> f)
        {
            if (CheckAccess()) return f();
            T result = default(T); Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new InvalidOperationException(error.Message, error);
            return result;
        }

        sealed class UiContext : SynchronizationContext
        {
            readonly Dispatcher _d;
            public UiContext(Dispatcher d) { _d = d; }
            public override void Post(SendOrPostCallback cb, object state) { _d.BeginInvoke(() => cb(state)); }
            public override void Send(SendOrPostCallback cb, object state) { _d.Invoke<object>(() => { cb(state); return null; }); }
            public override SynchronizationContext CreateCopy() { return this; }
        }
    }

    public class DispatcherTimer
    {
        Timer _timer;
        int _generation;
        TimeSpan _interval;
        /// <summary>A new interval takes effect at once: a running timer starts over with it.</summary>
        public TimeSpan Interval { get { return _interval; } set { _interval = value; if (IsEnabled) Start(); } }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            IsEnabled = true;
            int gen = ++_generation;
            var d = Deployment.Current.Dispatcher;
            long ms = Math.Max(1, (long)Interval.TotalMilliseconds);
            _timer = new Timer(_ =>
            {
                if (d.HasShutDown) { Stop(); return; }
                d.BeginInvoke(() => { if (IsEnabled && gen == _generation && Tick != null) Tick(this, EventArgs.Empty); });
            }, null, ms, ms);
        }

        public void Stop()
        {
            IsEnabled = false;
            _generation++;
            if (_timer != null) { _timer.Dispose(); _timer = null; }
        }
    }
}
