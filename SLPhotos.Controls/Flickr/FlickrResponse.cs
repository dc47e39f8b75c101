using System.Xml;
using System.Xml.Linq;

namespace SLPhotos.Controls.Flickr
{
    /// <summary>
    /// A parsed REST reply. A reply that is not XML is not OK and holds an empty rsp element.
    /// </summary>
    public class FlickrResponse
    {
        public FlickrResponse(string xml)
        {
            try
            {
                ResponseElement = XDocument.Parse(xml).Root;
            }
            catch (XmlException ex)
            {
                ResponseElement = new XElement("rsp");
                ErrorMessage = ex.Message;
                return;
            }
            IsOK = ResponseElement.Name == "rsp" && GetVal(ResponseElement.Attribute("stat")) == "ok";
            ErrorMessage = GetVal(ResponseElement.Element("err") == null ? null : ResponseElement.Element("err").Attribute("msg"));
        }

        public bool IsOK { get; private set; }
        public XElement ResponseElement { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// A missing attribute or element gives "".
        /// </summary>
        public static string GetVal(XAttribute a)
        {
            return a == null ? "" : a.Value;
        }

        public static string GetVal(XElement e)
        {
            return e == null ? "" : e.Value;
        }

        /// <summary>
        /// A missing or non-numeric value gives 0.
        /// </summary>
        public static int GetIntVal(XAttribute a)
        {
            int v;
            int.TryParse(GetVal(a), out v);
            return v;
        }

        public static int GetIntVal(XElement e)
        {
            int v;
            int.TryParse(GetVal(e), out v);
            return v;
        }
    }
}
