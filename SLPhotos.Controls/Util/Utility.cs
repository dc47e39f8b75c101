using System;
using System.Windows.Threading;

namespace SLPhotos.Controls.Util
{
    public class Utility
    {
        /// <summary>
        /// Runs the action once on the UI thread after the delay.
        /// </summary>
        public static void DelayInvoke(TimeSpan delay, Action action)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = delay;
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
