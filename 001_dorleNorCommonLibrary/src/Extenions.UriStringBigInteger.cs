/*
 * Extension helpers for joining URI path segments, turning hex text into bytes, searching strings
 * with a chosen comparison and Base64-encoding BouncyCastle big integers.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Math;

namespace dorleNor.Common.Library
{
    public static partial class Extenions
	{
		public static Uri Combine(this Uri uri, params string[] paths)
		{
			return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => $"{current.TrimEnd('/')}/{path.TrimStart('/')}"));
        }

        public static byte[] HexToByteArray(this string hex)
        {
            // Reads two characters at each even index, so "0aFF" gives {0x0A, 0xFF}; an odd-length
            // string makes the last Substring throw.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            // A null source makes the lifted comparison false, not an exception.
            return source?.IndexOf(value, comparisonType) >= 0;
        }

        public static string ToBase64(this BigInteger bigInteger, bool unsigned = true)
        {
            // The unsigned form omits the leading sign byte.
            return Convert.ToBase64String(unsigned ? bigInteger.ToByteArrayUnsigned() : bigInteger.ToByteArray());
        }
    }
}
