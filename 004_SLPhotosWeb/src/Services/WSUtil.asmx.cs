using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace SLPhotos.Web.Services
{
    /// <summary>
    /// Слой веб-сервисов используемый для достижения целей, которые лежат в области
    /// бубличного доступа. Неразумно лезть в самоё себя, если то, что ты хочешь сделать,
    /// доступно извне.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSUtil : System.Web.Services.WebService
    {
        /// <summary>
        /// Exposed over SOAP and HTTP by the ASMX handler; the input string is never read.
        /// </summary>
        [WebMethod]
        public string GetMD5Sum(string str)
        {
            // Every call, including with a null or empty input, gets an empty string back.
            return "";
        }
    }
}
