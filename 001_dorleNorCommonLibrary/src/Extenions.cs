/*
 * Byte-array helpers that produce Base64 text.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Crypto;

namespace dorleNor.Common.Library
{
    public static partial class Extenions
    {
        public static string ToBase64(this byte[] blob)
        {
            return Convert.ToBase64String(blob);
        }

        public static string ToBase64Url(this byte[] blob)
        {
            // Makes URL-safe unpadded Base64, e.g. bytes FB FF give "+/8=", which becomes "-_8".
            return Convert.ToBase64String(blob).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
