using System;
using System.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Crypto;

namespace dorleNor.Common.Library
{
    public static class Extenions
    {
        public static Uri Combine(this Uri uri, params string[] paths)
        {
            return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), path.TrimStart('/'))));
        }
        
        public static byte[] HexToByteArray(this string hex)
        {
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            return source?.IndexOf(value, comparisonType) >= 0;
        }

        public static string ToBase64(this Org.BouncyCastle.Math.BigInteger bigInteger, bool unsigned = true)
        {
            return Convert.ToBase64String(unsigned ? bigInteger.ToByteArrayUnsigned() : bigInteger.ToByteArray());
        }

        public static string ToBase64(this byte[] blob)
        {
            return Convert.ToBase64String(blob);
        }

        public static string ToBase64Url(this byte[] blob)
        {
            return Convert.ToBase64String(blob).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
