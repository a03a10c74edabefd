/*
 * Prepares an encrypted session token for an e-invoicing service. Both methods append the
 * timestamp as Unix milliseconds, 'token|millis', RSA-encrypt the bytes with the service's public
 * key and return Base64. Each returns true with encryptedToken set, or false with the exception
 * text in errorDesc.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace dorleNor.Common.Library
{
    public static class KsefService
    {
        public static bool EncryptToken(string token, string timestamp, string publicKey,
            out string errorDesc, out string encryptedToken)
        {
            errorDesc = null;
            encryptedToken = null;
            try
            {
                publicKey = CertificateHelper.RemovePublicKeyHeaders(publicKey);
                // Expects a bare RSA SubjectPublicKeyInfo; a non-RSA key fails the cast and is
                // reported as an error.
                RsaKeyParameters publicKeyParam = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));

                // timestamp must match the pattern exactly. Example: 1.5 seconds after the epoch
                // gives diff 1500 and the payload 'token|1500'.
                long diff = (long)(DateTime.ParseExact(timestamp, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

                string tokenWithTimestamp = $"{token}|{diff}";
                byte[] tokenBytesToEncrypt = Encoding.ASCII.GetBytes(tokenWithTimestamp);

                // PKCS#1 v1.5 limits input to key bytes minus 11, so 245 bytes for a 2048-bit key;
                // longer input throws.
                Pkcs1Encoding rsaEngine = new Pkcs1Encoding(new RsaEngine());
                rsaEngine.Init(true, publicKeyParam);
                byte[] encryptedTokenBytes = rsaEngine.ProcessBlock(tokenBytesToEncrypt, 0, tokenBytesToEncrypt.Length);
                encryptedToken = Convert.ToBase64String(encryptedTokenBytes);

                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }

        public static bool EncryptTokenV2(string token, string timestamp, string publicKey,
            out string errorDesc, out string encryptedToken)
        {
            errorDesc = null;
            encryptedToken = null;
            try
            {
                // Takes the key from an X.509 certificate and encodes the payload as UTF-8.
                publicKey = CertificateHelper.RemovePublicKeyHeaders(publicKey);

                X509CertificateParser parser = new X509CertificateParser();
                AsymmetricKeyParameter publicKeyParam = parser.ReadCertificate(Convert.FromBase64String(publicKey))
                    .GetPublicKey();

                // Accepts any format Parse recognizes; a string without an offset is read as local
                // time before conversion to UTC.
                DateTimeOffset dateTimeOffset = DateTimeOffset.Parse(timestamp);
                dateTimeOffset = dateTimeOffset.ToUniversalTime();
                long diff = dateTimeOffset.ToUnixTimeMilliseconds();

                string tokenWithTimestamp = $"{token}|{diff}";
                byte[] tokenBytesToEncrypt = Encoding.UTF8.GetBytes(tokenWithTimestamp);
                byte[] encryptedTokenBytes = BouncyCastleHelper.EncryptData(tokenBytesToEncrypt, publicKeyParam, "RSA-OAEP-256");
                encryptedToken = Convert.ToBase64String(encryptedTokenBytes);

                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }
    }
}
