using System;
using System.Security.Cryptography;
using System.Text;

namespace dorleNor.Common.Library
{
    internal static class CryptographyHelper
    {
        #region P1_EDM

        /// <summary>
        /// Metoda deszyfruje zawartość za pomocą algorytmu AES z siłą klucza 128 bitów.
        /// Deszyfrowanie implementowane w oparciu o .NET.
        /// </summary>
        /// <param name="value">Dane do odszyfrowania (Base64)</param>
        /// <param name="password">Hasło do algorytmu szyfrującego</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="decryptedContent">(zwracany parametr) Dane odszyfrowane</param>
        /// <returns>
        /// True - w przypadku powodzenia deszyfrowania
        /// False - w przypadku błędu deszyfrowania, patrz errorDesc
        /// </returns>
        internal static bool DecryptAES128(string value, string password, out string errorDesc, out string decryptedContent)
        {
            errorDesc = decryptedContent = null;

            try
            {
                byte[] value2Bytes = Convert.FromBase64String(value);

                using (var transform = GetAES128Transform(password, asDecryptor: true))
                {
                    byte[] result = transform.TransformFinalBlock(value2Bytes, 0, value2Bytes.Length);
                    decryptedContent = Encoding.UTF8.GetString(result);
                    return true;
                }
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Metoda szyfruje zawartość za pomocą algorytmu AES z siłą klucza 128 bitów.
        /// Szyfrowanie implementowane w oparciu o .NET.
        /// </summary>
        /// <param name="value">Dane do zaszyfrowania</param>
        /// <param name="password">Hasło do algorytmu szyfrującego</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="encryptedContent">(zwracany parametr) Dane zaszyfrowane (Base64)</param>
        /// <returns>
        /// True - w przypadku powodzenia szyfrowania
        /// False - w przypadku błędu szyfrowania, patrz errorDesc
        /// </returns>
        internal static bool EncryptAES128(string value, string password, out string errorDesc, out string encryptedContent)
        {
            errorDesc = encryptedContent = null;

            try
            {
                byte[] value2Bytes = Encoding.UTF8.GetBytes(value);

                using (var transform = GetAES128Transform(password, asDecryptor: false))
                {
                    byte[] result = transform.TransformFinalBlock(value2Bytes, 0, value2Bytes.Length);
                    encryptedContent = Convert.ToBase64String(result);
                    return true;
                }
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Metoda zwraca obiekt umożliwiający szyfrowanie/deszyfrowanie zgodnie z algorytmem AES z 128 bitowym kluczem.
        /// Klucz to pierwsze 16 bajtów skrótu SHA256 hasła, wektor IV jest zerowy.
        /// </summary>
        /// <param name="password">Hasło, z którego zostanie wyznaczony klucz do szyfrowania/deszyfrowania</param>
        /// <param name="asDecryptor">True jeśli decryptor, False jeśli encryptor</param>
        private static ICryptoTransform GetAES128Transform(string password, bool asDecryptor)
        {
            byte[] key = new byte[16];
            byte[] iv = new byte[16];
            byte[] aesPassword = new byte[0];

            using (var sha256 = SHA256.Create())
            {
                aesPassword = sha256.ComputeHash(Encoding.GetEncoding(1250).GetBytes(password));
            }

            Buffer.BlockCopy(aesPassword, 0, key, 0, 16);
            using (Aes aes = Aes.Create())
            {
                return asDecryptor
                    ? aes.CreateDecryptor(key, iv)
                    : aes.CreateEncryptor(key, iv);
            }
        }

        #endregion P1_EDM
    }
}
