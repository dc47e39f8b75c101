using System;
using System.Security.Cryptography;
using System.Text;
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
        /// Exposed over SOAP and HTTP by the ASMX handler; answers the lowercase hex MD5 of the input's UTF-8 bytes.
        /// </summary>
        [WebMethod]
        public string GetMD5Sum(string str)
        {
            // A null input is hashed as the empty string.
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? ""));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
