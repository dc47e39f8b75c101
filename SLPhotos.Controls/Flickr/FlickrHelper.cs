/*
 * Holds static settings for Flickr calls in a class with a private constructor, so it cannot be
 * instantiated; PERMS defaults to read.
 */
namespace SLPhotos.Controls.Flickr {
	public class FlickrHelper {
        
        // Fields
        public static string APIKEY = "";
        public static string FROB = "";
        public static string PERMS = "read";
        public static string SECRET = "";
        public static string TOKEN = "";
        
        // Methods
        private FlickrHelper() {
        }

	}

}
