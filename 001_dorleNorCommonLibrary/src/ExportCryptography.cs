using System;
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library
{
    public partial class ExportCryptography
    {
        /// <summary>
        /// Szyfruje podaną treść (content) podanym kluczem publicznym (publicKey). Używany jest podany algorytm szyfrowania (algorithm).
        /// </summary>
        /// <param name="content">Tekst do zaszyfrowania, musi być w Base64</param>
        /// <param name="publicKey">Klucz publiczny (certyfikat)</param>
        /// <param name="algorithm">Algorytm szyfrowania, można przekazać nazwę algorytmu (Algorithm), klasę szyfrowania (CryptographyClass), OID</param>
        /// <param name="errorDesc">Komunikat błędu</param>
        /// <param name="encryptedContent">Zaszyfrowany tekst w Base64</param>
        /// <returns>Status szyfrowania</returns>
        public static Boolean Encrypt(
            [MarshalAs(UnmanagedType.LPWStr)] String content,
            [MarshalAs(UnmanagedType.LPWStr)] String publicKey,
            [MarshalAs(UnmanagedType.LPWStr)] String algorithm,
            [MarshalAs(UnmanagedType.LPWStr)] out String errorDesc,
            [MarshalAs(UnmanagedType.LPWStr)] out String encryptedContent)
        {
            logger.WriteFuncIn("SzyfrujKluczemPublicznym");
            logger.WriteInParam("content", content);
            logger.WriteInParam("publicKey", publicKey);
            logger.WriteInParam("algorithm", algorithm);

            Boolean returnValue = CryptographyService.Encrypt(content, publicKey, algorithm, out errorDesc, out encryptedContent);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("encryptedContent", encryptedContent);
            logger.WriteFuncOut("SzyfrujKluczemPublicznym", returnValue);

            return returnValue;
        }

        /// <summary>
        /// Podpisuje podaną treść (content) kluczem prywatnym z podanego certyfikatu, z użyciem (opcjonalnie) podanego hasła (password) i podanego SHA.
        /// </summary>
        /// <param name="content">Tekst do podpisu, nie musi być w Base64</param>
        /// <param name="certBase64">Certyfikat w Base64</param>
        /// <param name="password">Hasło do klucza szyfrowania, null, jeżeli brak hasła</param>
        /// <param name="shaHash">1 - SHA-1; 384 - SHA-384; 512 - SHA-512; 256 - SHA-256; null/0 - SHA-256</param>
        /// <param name="resultInBase64Url">W przypadku true, zwracana jest wartość w Base64Url, inaczej w Base64</param>
        /// <param name="errorDesc">Komunikat błędu</param>
        /// <param name="signature">Podpisany tekst w formacie Base64 lub Base64Url</param>
        /// <returns>Status podpisu</returns>
        public static Boolean SignWithPrivateKey(
            [MarshalAs(UnmanagedType.LPWStr)] String content,
            [MarshalAs(UnmanagedType.LPWStr)] String certBase64,
            [MarshalAs(UnmanagedType.LPWStr)] String password,
            Int32 shaHash,
            Boolean resultInBase64Url,
            [MarshalAs(UnmanagedType.LPWStr)] out String errorDesc,
            [MarshalAs(UnmanagedType.LPWStr)] out String signature)
        {
            logger.WriteFuncIn("PodpiszKluczemPrywatnym");
            logger.WriteInParam("content", content);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("shaHash", shaHash);

            Boolean returnValue = CryptographyService.SignWithPrivateKey(content, certBase64, password, shaHash, resultInBase64Url, out errorDesc, out signature);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("signature", signature);
            logger.WriteFuncOut("PodpiszKluczemPrywatnym", returnValue);

            return returnValue;
        }
    }
}
