using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DALOffice.Utils
{
    public static class MD5Ex
    {
        /// <summary>
        /// Skrót MD5 tekstu (UTF-8) zapisany szesnastkowo małymi literami.
        /// </summary>
        public static string ComputeMd5String(string value)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(x => x.ToString("x2")));
            }
        }
    }
}
