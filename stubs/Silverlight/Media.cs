// Stand-in for the Silverlight runtime: colours, brushes, transforms, effects and BitmapImage (which really fetches its address).
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }

        internal static Color Parse(string s)
        {
            if (!s.StartsWith("#"))
                return (Color)typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null);
            uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
            if (s.Length == 7) v |= 0xFF000000;
            return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }

    /// <summary>
    /// Only four named colours exist here, so a colour name that Silverlight accepts in XAML, such
    /// as Red, makes Color.Parse fail.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class Transform : DependencyObject { }
    public class TranslateTransform : Transform { public double X { get; set; } public double Y { get; set; } }
    public class RotateTransform : Transform { public double Angle { get; set; } }

    public class Projection : DependencyObject { }
    public class PlaneProjection : Projection { public double RotationY { get; set; } }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Effects
{
    public class Effect : DependencyObject { }

    public class DropShadowEffect : Effect
    {
        public Color Color { get; set; }
        public double ShadowDepth { get; set; } = 5;
        public double BlurRadius { get; set; } = 5;
        public double Opacity { get; set; } = 1;
    }
}

namespace System.Windows.Media.Imaging
{

    /// <summary>Fetches its address (http through the machine's proxy setting, or an app resource) and raises ImageOpened or ImageFailed on the UI thread.</summary>
    public class BitmapImage : ImageSource
    {
        static readonly HttpClient Http = new HttpClient();
        Uri _uri;

        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public Uri UriSource
        {
            get { return _uri; }
            set { _uri = value; if (value != null) Fetch(value); }
        }

        public override string ToString() { return _uri == null ? "" : _uri.OriginalString; }

        void Fetch(Uri uri)
        {
            var d = Deployment.Current.Dispatcher;
            Task.Run(async () =>
            {
                try
                {
                    // The fetched bytes or resource are discarded, not decoded. ImageOpened is
                    // therefore raised for any content that loads, where Silverlight raises
                    // ImageFailed for data that is not a valid image.
                    if (uri.IsAbsoluteUri && uri.Scheme.StartsWith("http"))
                        await Http.GetByteArrayAsync(uri);
                    else
                        Markup.XamlLoader.OpenResource(uri).Dispose();
                    d.BeginInvoke(() => { if (ImageOpened != null) ImageOpened(this, new RoutedEventArgs()); });
                }
                catch (Exception e)
                {
                    d.BeginInvoke(() => { if (ImageFailed != null) ImageFailed(this, new ExceptionRoutedEventArgs { ErrorException = e }); });
                }
            });
        }
    }
}
