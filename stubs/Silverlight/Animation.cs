// Stand-in for the Silverlight runtime: storyboards set each animation's final value on the UI thread's next turn (Silverlight's next tick), then raise Completed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; private set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan t) { return new KeyTime { TimeSpan = t }; }
    }

    public enum EasingMode { EaseOut, EaseIn, EaseInOut }
    public class EasingFunctionBase : DependencyObject { public EasingMode EasingMode { get; set; } }
    public class CubicEase : EasingFunctionBase { }

    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public event EventHandler Completed;
        internal void RaiseCompleted() { if (Completed != null) Completed(this, EventArgs.Empty); }
        /// <summary>The value the animation ends on, or null when it sets none.</summary>
        internal virtual object FinalValue { get { return null; } }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public EasingFunctionBase EasingFunction { get; set; }
        internal override object FinalValue { get { return To; } }
    }

    public class ColorAnimation : Timeline
    {
        public Color? From { get; set; }
        public Color? To { get; set; }
        internal override object FinalValue { get { return To; } }
    }

    public class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
        public KeyTime KeyTime { get; set; }
    }
    public class EasingDoubleKeyFrame : DoubleKeyFrame { public EasingFunctionBase EasingFunction { get; set; } }
    public class LinearDoubleKeyFrame : DoubleKeyFrame { }

    public class ObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
        public KeyTime KeyTime { get; set; }
    }
    public class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    [ContentProperty("KeyFrames")]
    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public List<DoubleKeyFrame> KeyFrames { get; } = new List<DoubleKeyFrame>();
        internal override object FinalValue { get { return KeyFrames.Count == 0 ? null : (object)KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).Last().Value; } }
    }

    [ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public List<ObjectKeyFrame> KeyFrames { get; } = new List<ObjectKeyFrame>();
        internal override object FinalValue { get { return KeyFrames.Count == 0 ? null : KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).Last().Value; } }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        int _run;

        /// <summary>The XAML name scope the storyboard was written in, for TargetName.</summary>
        internal Func<string, object> Names;

        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTargetName(Timeline t, string name) { t.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline t) { return (string)t.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline t, PropertyPath path) { t.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline t) { return (PropertyPath)t.GetValue(TargetPropertyProperty); }

        /// <summary>
        /// Nothing moves over time: on the dispatcher's next turn each animation's To or latest key
        /// frame value is set at once, ignoring Duration, From and easing, whereas Silverlight
        /// animates over the duration and raises Completed when it ends.
        /// </summary>
        public void Begin()
        {
            int run = ++_run;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (run != _run) return;
                Apply(this, null, null);
                foreach (var c in Children) c.RaiseCompleted();
                RaiseCompleted();
            });
        }

        /// <summary>
        /// Stop only cancels a Begin still waiting on the dispatcher, and values already set stay,
        /// whereas Silverlight's Stop returns the animated properties to their values from before
        /// the storyboard.
        /// </summary>
        public void Stop() { _run++; }
        /// <summary>
        /// Does nothing, unlike Silverlight, which holds the storyboard where it is until it is
        /// resumed.
        /// </summary>
        public void Pause() { }

        void Apply(Timeline t, object target, PropertyPath path)
        {
            target = (GetTargetName(t) is string n ? Names(n) : null) ?? target;
            path = GetTargetProperty(t) ?? path;
            var sb = t as Storyboard;
            if (sb != null) { foreach (var c in sb.Children) Apply(c, target, path); return; }
            var value = t.FinalValue;
            if (value != null && target != null && path != null) SetPath(target, path.Path, value);
        }

        /// <summary>Follows a plain name, or a path such as (Border.Background).(SolidColorBrush.Color), and sets the last part.</summary>
        internal static void SetPath(object target, string path, object value)
        {
            var parts = Regex.Matches(path, @"\(([^)]*)\)|([^.()]+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            for (int i = 0; i < parts.Count; i++)
            {
                string owner = null, name = parts[i];
                int dot = name.IndexOf('.');
                if (dot > 0) { owner = name.Substring(0, dot); name = name.Substring(dot + 1); }
                if (i == parts.Count - 1) { XamlLoader.SetProperty(target, owner == null ? name : owner + "." + name, value); return; }
                target = XamlLoader.FindProperty(target.GetType(), name).GetValue(target);
            }
        }
    }
}
