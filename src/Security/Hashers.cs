using System.Security.Cryptography;
using System.Text;

namespace QuaneVel.Security
{
    public class Hashers
    {
        /// <summary>
        /// The sign of every broker call: lowercase hex SHA-1 of date, user, processid and data
        /// joined, in UTF-8.
        /// </summary>
        public static string getSha1FromRequest(string date, string user, string processid, string data)
        {
            StringBuilder sign = new StringBuilder();
            using (SHA1 sha1 = SHA1.Create())
            {
                foreach (byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(date + user + processid + data)))
                {
                    sign.Append(b.ToString("x2"));
                }
            }
            return sign.ToString();
        }
    }
}
