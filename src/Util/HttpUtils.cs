using System.Configuration;
using System.Net;

namespace QuaneVel.Util
{
    public class HttpUtils
    {
        /// <summary>
        /// The terminal's address as the echo service of App.config's publicIpUrl sees it. A
        /// failure throws.
        /// </summary>
        public static string getPublicIp()
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(ConfigurationManager.AppSettings["publicIpUrl"]).Trim();
            }
        }
    }
}
