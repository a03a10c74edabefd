using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace dorleNor.Common.Library
{
    public partial class ExportCryptography
    {
        #region P1_EDM

        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Metoda szyfruje zawartość za pomocą algorytmu AES z siłą klucza 128 bitów.
        /// Szyfrowanie implementowane w oparciu o .NET.
        /// </summary>
        /// <param name="content">Dane do zaszyfrowania</param>
        /// <param name="password">Hasło do algorytmu szyfrującego</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="encryptedContent">(zwracany parametr) Dane zaszyfrowane</param>
        /// <returns>
        /// true - w przypadku powodzenia szyfrowania
        /// false - w przypadku błędu szyfrowania, patrz errorDesc
        /// </returns>
        [DllExport(CallingConvention = CallingConvention.Winapi)]
        public static bool EncryptAES128([MarshalAs(UnmanagedType.LPWStr)]string content, [MarshalAs(UnmanagedType.LPWStr)]string password, [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)]out string encryptedContent)
        {
            logger.WriteFuncIn("SzyfrujAES128");
            logger.WriteInParam("content", content);
            logger.WriteInParamAsSHA256("password", password);
            bool result = CryptographyHelper.EncryptAES128(content, password, out errorDesc, out encryptedContent);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("encryptedContent", encryptedContent);
            logger.WriteFuncOut("SzyfrujAES128", result);
            return result;
        }

        /// <summary>
        /// Metoda deszyfruje zawartość za pomocą algorytmu AES z siłą klucza 128 bitów.
        /// Deszyfrowanie implementowane w oparciu o .NET.
        /// </summary>
        /// <param name="content">Dane do deszyfrowania</param>
        /// <param name="password">Hasło do algorytmu szyfrującego</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="decryptedContent">(zwracany parametr) Dane odszyfrowane</param>
        /// <returns>
        /// true - w przypadku powodzenia deszyfrowania
        /// false - w przypadku błędu deszyfrowania, patrz errorDesc
        /// </returns>
        [DllExport(CallingConvention = CallingConvention.Winapi)]
        public static bool DecryptAES128([MarshalAs(UnmanagedType.LPWStr)]string content, [MarshalAs(UnmanagedType.LPWStr)]string password, [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)]out string decryptedContent)
        {
            logger.WriteFuncIn("DeszyfrujAES128");
            logger.WriteInParam("content", content);
            logger.WriteInParamAsSHA256("password", password);
            bool result = CryptographyHelper.DecryptAES128(content, password, out errorDesc, out decryptedContent);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("decryptedContent", decryptedContent);
            logger.WriteFuncOut("DeszyfrujAES128", result);
            return result;
        }

        #endregion P1_EDM
    }
}
