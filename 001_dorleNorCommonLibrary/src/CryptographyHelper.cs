using System;
using System.Security.Cryptography;
using System.Text;

namespace dorleNor.Common.Library
{
    internal static class CryptographyHelper
    {
        public static Boolean DecryptAES128(String value, String password, out String errorDesc, out String encryptedContent)
        {
            encryptedContent = null;
            errorDesc = null;
            
            try
            {
                Byte[] valueAsBytes = Convert.FromBase64String(value);
                using (var transform = GetAES128Transform(password, true))
                {
                    Byte[] decryptedContent = transform.TransformFinalBlock(valueAsBytes, 0, valueAsBytes.Length);
                    encryptedContent = Encoding.UTF8.GetString(decryptedContent);

                    return true;
                }
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }            

            return false;
        }

        public static Boolean EncryptAES128(String value, String password, out String errorDesc, out String decryptedContent)
        {
            decryptedContent = null;
            errorDesc = null;

            try
            {
                Byte[] valueAsBytes = Encoding.UTF8.GetBytes(value);
                using (var transform = GetAES128Transform(password, false))
                {
                    Byte[] decryptedBytes = transform.TransformFinalBlock(valueAsBytes, 0, valueAsBytes.Length);
                    decryptedContent = Convert.ToBase64String(decryptedBytes);

                    return true;
                }
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        private static ICryptoTransform GetAES128Transform(String password, Boolean asDecryptor)
        {
            Byte[] EncryptionKey = new Byte[16];
            Byte[] IV = new Byte[16];
            Byte[] hash = new Byte[0];

            using (SHA256 sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(Encoding.GetEncoding(1250).GetBytes(password));
            }
            Buffer.BlockCopy(hash, 0, EncryptionKey, 0, 16);

            using (Aes aesProvider = Aes.Create())
            {
                return asDecryptor
                    ? aesProvider.CreateDecryptor(EncryptionKey, IV)
                    : aesProvider.CreateEncryptor(EncryptionKey, IV);
            }
        }
    }
}
