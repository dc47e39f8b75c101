/*
 * On every page load, fetches a fixed REST URL synchronously and reads the whole response body
 * into a local string before closing the response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace SLPhotos.Web
{
    public class WebForm1 : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create("http://flickr.com/services/rest/?method=flickr.auth.getFrob&api_key=YOUR_API_KEY&api_sig=");
            // GetResponse blocks the page thread and throws WebException on error statuses; that
            // happens before the try, so there is then no response to close.
            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
            try
            {
                System.IO.TextReader reader = new System.IO.StreamReader(response.GetResponseStream());
                string xml = reader.ReadToEnd();
                // Closing the reader also closes the response stream; the response is closed
                // afterwards, even when reading fails, to release the connection.
                reader.Close();
            }
            finally
            {
                response.Close();
            }
        }
    }
}
