// Stand-in for the Smooth Streaming player that PhotoIcon uses: Source fetches the stream address, Play/Pause/Stop move its state, Position runs while it plays.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.Media.SmoothStreaming;

namespace Microsoft.Web.Media.SmoothStreaming
{
    public enum SmoothStreamingMediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }
}

namespace Microsoft.SilverlightMediaFramework.Player
{
    public class CoreSmoothStreamingMediaElement : FrameworkElement
    {
        static readonly HttpClient Http = new HttpClient();
        readonly Stopwatch _played = new Stopwatch();
        Uri _source;
        SmoothStreamingMediaElementState _state = SmoothStreamingMediaElementState.Closed;

        public event RoutedEventHandler CurrentStateChanged, MediaEnded, MediaOpened;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public SmoothStreamingMediaElementState CurrentState { get { return _state; } }
        /// <summary>
        /// Position is wall-clock time while playing, and NaturalDuration is never set, unlike the
        /// real player, which takes both from the stream.
        /// </summary>
        public TimeSpan Position { get { return _played.Elapsed; } }
        public Duration NaturalDuration { get; private set; }

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                _played.Reset();
                if (value == null) { SetState(SmoothStreamingMediaElementState.Closed); return; }
                SetState(SmoothStreamingMediaElementState.Opening);
                var d = Dispatcher;
                Task.Run(async () =>
                {
                    try
                    {
                        var bytes = await Http.GetByteArrayAsync(value);
                        d.BeginInvoke(() =>
                        {
                            if (_source != value) return;
                            if (MediaOpened != null) MediaOpened(this, new RoutedEventArgs());
                            if (_state == SmoothStreamingMediaElementState.Opening) SetState(SmoothStreamingMediaElementState.Stopped);
                        });
                    }
                    catch (Exception e)
                    {
                        d.BeginInvoke(() => { if (_source == value && MediaFailed != null) MediaFailed(this, new ExceptionRoutedEventArgs { ErrorException = e }); });
                    }
                });
            }
        }

        public void Play() { _played.Start(); SetState(SmoothStreamingMediaElementState.Playing); }
        public void Pause() { _played.Stop(); SetState(SmoothStreamingMediaElementState.Paused); }
        public void Stop() { _played.Reset(); SetState(SmoothStreamingMediaElementState.Stopped); }

        void SetState(SmoothStreamingMediaElementState state)
        {
            if (_state == state) return;
            _state = state;
            if (CurrentStateChanged != null) CurrentStateChanged(this, new RoutedEventArgs());
        }
    }
}
