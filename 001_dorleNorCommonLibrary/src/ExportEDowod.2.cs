using System.Runtime.InteropServices;

namespace dorleNor.Common.Library
{
    public class ExportEDowod
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        #region P13_EDOWOD

        /// <summary>
        /// Metoda podpisuje dokument xades-enveloped wykorzystując standard XAdES-BES certyfikatem z E-Dowodu.
        /// </summary>
        /// <param name="docToSign">Dokument do podpisania</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu.</param>
        /// <param name="returnOnlyDigitialSign">Czy zwrócić tylko element podpisu</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="pin">E-PIN do eToken'a</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="xmlResult">(zwracany parametr) Wynik w postaci ciągu znaków (w formacie XML), gdy operacja zakończy się powodzeniem</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu
        /// false - w przypadku błędu podpisu, patrz errorDesc
        /// </returns>
        [DllExport(CallingConvention = CallingConvention.Winapi)]
        public static bool EDowodSignDocExport([MarshalAs(UnmanagedType.LPWStr)]string docToSign, bool withVerifySign, bool returnOnlyDigitialSign, [MarshalAs(UnmanagedType.LPWStr)]string driverPath, [MarshalAs(UnmanagedType.LPWStr)]string pin, [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)]out string xmlResult)
        {
            logger.WriteFuncIn("EDowodPodpisz");
            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("returnOnlyDigitialSign", returnOnlyDigitialSign);
            logger.WriteInParam("driverPath", driverPath);
            logger.WriteInParamAsSHA256("pin", pin);
            bool result = EDowodService.SignDoc(docToSign, pin, withVerifySign, returnOnlyDigitialSign, driverPath, true, out errorDesc, out xmlResult);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("xmlResult", xmlResult);
            logger.WriteFuncOut("EDowodPodpisz", result);
            return result;
        }

        /// <summary>
        /// Metoda podpisuje dokument xades-enveloped wykorzystując standard XAdES-BES certyfikatem z E-Dowodu.
        /// Znacznik zamieszczony w dokumencie, zaznaczony wyrażeniem xpath, zostanie podpisany.
        /// </summary>
        /// <param name="docToSign">Dokument do podpisania</param>
        /// <param name="xpath">xpath wskazujący fragment dokumentu do podpisu (wyrażenie w języku XPath, np /Oswiadczenie/SekcjaC/Podpis)</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu.</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="pin">E-PIN do eToken'a</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="xmlResult">(zwracany parametr) Wynik w postaci ciągu znaków (w formacie XML), gdy operacja zakończy się powodzeniem</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu
        /// false - w przypadku błędu podpisu, patrz errorDesc
        /// </returns>
        [DllExport(CallingConvention = CallingConvention.Winapi)]
        public static bool EDowodSignDocXPathExport([MarshalAs(UnmanagedType.LPWStr)]string docToSign, [MarshalAs(UnmanagedType.LPWStr)]string xpath, bool withVerifySign, [MarshalAs(UnmanagedType.LPWStr)]string driverPath, [MarshalAs(UnmanagedType.LPWStr)]string pin, [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)]out string xmlResult)
        {
            logger.WriteFuncIn("EDowodPodpiszXPath");
            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParam("xpath", xpath);
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("driverPath", driverPath);
            logger.WriteInParamAsSHA256("pin", pin);
            bool result = EDowodService.SignDocXPath(docToSign, xpath, pin, withVerifySign, driverPath, true, out errorDesc, out xmlResult);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("xmlResult", xmlResult);
            logger.WriteFuncOut("EDowodPodpiszXPath", result);
            return result;
        }

        /// <summary>
        /// Metoda podpisuje dokument xades-enveloped wykorzystując standard XAdES-BES certyfikatem z E-Dowodu.
        /// Znacznik zamieszczony w dokumencie, zaznaczony wyrażeniem xpath, zostanie podpisany.
        /// </summary>
        /// <param name="pathToSource">Ścieżka do dokumentu do podpisania</param>
        /// <param name="pathToTarget">Ścieżka do pliku wynikowego</param>
        /// <param name="xpath">xpath wskazujący fragment dokumentu do podpisu (wyrażenie w języku XPath, np /Oswiadczenie/SekcjaC/Podpis)</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="pin">E-PIN do eToken'a</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu i zapisu pliku
        /// false - w przypadku błędu, patrz errorDesc
        /// </returns>
        [DllExport(CallingConvention = CallingConvention.Winapi)]
        public static bool EDowodSignXMLExport([MarshalAs(UnmanagedType.LPWStr)]string pathToSource, [MarshalAs(UnmanagedType.LPWStr)]string pathToTarget, [MarshalAs(UnmanagedType.LPWStr)]string xpath, [MarshalAs(UnmanagedType.LPWStr)]string driverPath, [MarshalAs(UnmanagedType.LPWStr)]string pin, [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc)
        {
            logger.WriteFuncIn("EDowodPodpiszXML");
            logger.WriteInParam("pathToSource", pathToSource);
            logger.WriteInParam("pathToTarget", pathToTarget);
            logger.WriteInParam("xpath", xpath);
            logger.WriteInParam("driverPath", driverPath);
            logger.WriteInParamAsSHA256("pin", pin);
            bool result = EDowodService.SignXML(pathToSource, pathToTarget, xpath, pin, true, driverPath, false, out errorDesc);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteFuncOut("EDowodPodpiszXML", result);
            return result;
        }

        /// <summary>
        /// Metoda podpisuje podany dokument certyfikatem z E-Dowodu i odczytuje dane użytkownika z certyfikatu
        /// </summary>
        /// <param name="docToSign">Dokument do podpisania</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu.</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="pin">E-PIN do eToken'a</param>
        /// <param name="serialNumber">Numer seryjny użytkownika</param>
        /// <param name="firstName">Imię użytkownika</param>
        /// <param name="lastName">Nazwisko użytkownika</param>
        /// <param name="PESEL">PESEL użytkownika</param>
        /// <param name="dateOfBirth">Data urodzenia użytkownika</param>
        /// <param name="gender">Płeć użytkownika</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <returns>
        /// true - w przypadku powodzenia odczytu danych
        /// false - w przypadku błędu, patrz errorDesc
        /// </returns>
        [DllExport(CallingConvention = CallingConvention.Winapi)]
        public static bool EDowodGetUserDataExport([MarshalAs(UnmanagedType.LPWStr)]string docToSign, bool withVerifySign, [MarshalAs(UnmanagedType.LPWStr)]string driverPath, [MarshalAs(UnmanagedType.LPWStr)]string pin, [MarshalAs(UnmanagedType.LPWStr)]out string serialNumber, [MarshalAs(UnmanagedType.LPWStr)]out string firstName, [MarshalAs(UnmanagedType.LPWStr)]out string lastName, [MarshalAs(UnmanagedType.LPWStr)]out string PESEL, [MarshalAs(UnmanagedType.LPWStr)]out string dateOfBirth, out char gender, [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc)
        {
            logger.WriteFuncIn("EDowodPobierzDane");
            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("driverPath", driverPath);
            logger.WriteInParamAsSHA256("pin", pin);
            bool result = EDowodService.GetUserData(docToSign, withVerifySign, driverPath, pin, out serialNumber, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out errorDesc);
            logger.WriteOutParam("serialNumber", serialNumber);
            logger.WriteOutParam("firstName", firstName);
            logger.WriteOutParam("lastName", lastName);
            logger.WriteOutParam("PESEL", PESEL);
            logger.WriteOutParam("dateOfBirth", dateOfBirth);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteFuncOut("EDowodPobierzDane", result);
            return result;
        }

        #endregion P13_EDOWOD
    }
}
