/*
 * Builds the relative URIs the navigation frame uses for a user's sets, a single set, photos,
 * interest, favorites, keyword search and home, and holds login values in one static dictionary
 * shared for the app's lifetime. The Login* properties read and write that dictionary under fixed
 * keys, while the Cookie_* properties go through the UIUtil cookie helpers instead. GetQueryString
 * lets pages read route parameters without checking for a missing key first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Browser;

namespace SLPhotos.Codes
{
    public class AppSession
    {
        /// <summary>
        /// One store for every caller; keys are the fixed names used by the Login* properties or
        /// any key passed to SetValue.
        /// </summary>
        static Dictionary<string, object> _dic = new Dictionary<string, object>();

        /// <summary>
        /// The uid goes in unescaped, so uid "123" gives "/photos/123/sets".
        /// </summary>
        public static Uri GetUserSetsUri(string uid)
        {
            string uri = string.Format("/photos/{0}/sets", uid);
            return new Uri(uri, UriKind.Relative);
        }

        public static Uri GetUserSetPhotosUri(string uid, string sid)
        {
            string uri = string.Format("/photos/{0}/sets/{1}", uid, sid);
            return new Uri(uri, UriKind.Relative);
        }

        public static Uri GetUserPhotosUri(string uid)
        {
            string uri = string.Format("/photos/{0}", uid);
            return new Uri(uri, UriKind.Relative);
        }

        public static Uri GetPhotoSearchUri(string keyword)
        {
            // The keyword is URL-escaped, so a '/', '?', '#' or '&' in it stays inside its part.
            string uri = string.Format("/search/{0}", Uri.EscapeDataString(keyword));
            return new Uri(uri, UriKind.Relative);
        }

        public static Uri GetUserInterestPhotosUri(string uid)
        {
            string uri = string.Format("/photos/{0}/interest", uid);
            return new Uri(uri, UriKind.Relative);
        }

        public static Uri GetUserFavPhotosUri(string uid)
        {
            string uri = string.Format("/photos/{0}/favorites", uid);
            return new Uri(uri, UriKind.Relative);
        }


        /// <summary>
        /// Returns "" instead of throwing when the key is absent, so callers can test the result
        /// with string.IsNullOrEmpty.
        /// </summary>
        public static string GetQueryString(NavigationContext ctx, string key)
        {
            if (!ctx.QueryString.ContainsKey(key))
                return "";
            return ctx.QueryString[key];
        }

        public static Uri HomeUri { get { return new Uri("/home", UriKind.Relative); } }

        /// <summary>
        /// Adds a new key or overwrites an existing one; a null val is stored as is.
        /// </summary>
        public static void SetValue(string key, object val)
        {
            if (_dic.ContainsKey(key))
            {
                _dic[key] = val;
                return;
            }
            _dic.Add(key, val);
        }

        /// <summary>
        /// A null result means either the key was never set or null was stored.
        /// </summary>
        public static object GetValue(string key)
        {
            if (!_dic.ContainsKey(key))
                return null;
            return _dic[key];
        }

        public static string LoginUserID
        {
            get
            {
                // Concatenating with "" turns a null into "", so an unset login value reads as an
                // empty string, never null.
                return "" + GetValue("LoginUserID");
            }
            set
            {
                SetValue("LoginUserID", value);
            }
        }

        public static string LoginUsername
        {
            get
            {
                return "" + GetValue("LoginUsername");
            }
            set
            {
                SetValue("LoginUsername", value);
            }
        }

        public static string LoginUserToken
        {
            get
            {
                return "" + GetValue("LoginUserToken");
            }
            set
            {
                SetValue("LoginUserToken", value);
            }
        }

        /// <summary>
        /// Kept in a cookie through UIUtil rather than in the dictionary.
        /// </summary>
        public static string Cookie_Token
        {
            get
            {
                return Controls.UI.UIUtil.GetCookie("Cookie_Token");
            }
            set
            {
                Controls.UI.UIUtil.SetCookie("Cookie_Token", value);
            }
        }

        public static string Cookie_LastUri
        {
            get
            {
                return Controls.UI.UIUtil.GetCookie("Cookie_LastUri");
            }
            set
            {
                Controls.UI.UIUtil.SetCookie("Cookie_LastUri", value);
            }
        }
    }
}
