using System;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Media;
using System.Windows.Media.Effects;
 

namespace SLPhotos.Controls.UI
{
    public class UIUtil
    {
        static UIUtil()
        {
        }

        private static ResourceDictionary _resourceDir;
        /// <summary>
        /// Loaded on first use and kept for the life of the app.
        /// </summary>
        private static ResourceDictionary StyleResource
        {
            get
            {
                if (_resourceDir == null)
                {
                    _resourceDir = new ResourceDictionary();
                    _resourceDir.Source = new Uri("/Assets/Style.xaml", UriKind.Relative);
                }
                return _resourceDir;
            }
        }


        public static DropShadowEffect NewGlowEffect(Color clr, double radius)
        {
            DropShadowEffect dropTxt = new DropShadowEffect
            {
                Color = clr,
                ShadowDepth = 0,
                BlurRadius = radius
            };
            return dropTxt;
        }

        public static Style GetStyle(string key)
        {
            return (Style)StyleResource[key];
        }

        #region Cookie ----------------
        public static void SetCookie(string key, string value)
        {
            // About ten years ahead. The "R" format gives the RFC1123 date that the cookie expires
            // attribute expects.
            DateTime dt = DateTime.Now + TimeSpan.FromDays(3560);
            // Key and value go in as they are, with no encoding, so a ';' in either one, or an
            // '=' in the key, breaks later reads.
            string ck = key.Trim() + "=" + value.Trim() + ";" + "expires=" + dt.ToString("R");

            HtmlPage.Document.SetProperty("cookie", ck);
        }

        public static string GetCookie(string key)
        {
            string[] cookies = HtmlPage.Document.Cookies.Split(';');
            foreach (var ck in cookies)
            {
                // Only the first '=' parts the name from the value, so a value may hold '='; c[1]
                // is returned without trimming.
                string[] c = ck.Split(new char[] { '=' }, 2);
                if (c.Length == 2 && c[0].Trim() == key)
                {
                    return c[1];
                }
            }
            // A missing key and an empty value both give "".
            return "";
        }
        #endregion
    }
}
