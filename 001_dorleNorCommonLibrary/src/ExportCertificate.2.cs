using System;

using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.OpenSsl;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Resources;
using Newtonsoft.Json;
using System.ServiceModel;
using Jose;



namespace dorleNor.Common.Library
{
    /// <summary>
    /// Static facade over CertificateService. Every method follows the same order: log the inputs,
    /// call the service, log the outputs, convert the text outputs from UTF-8 to ANSI, then log the
    /// result. Keys, passwords and bundles are written only as SHA-256 hashes.
    /// </summary>
    public class ExportCertificate
    {
        /// <summary>
        /// One shared logger for all calls, created from the global configuration when the class is
        /// first used.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Metoda służy do generowania klucza prywatnego.
        /// </summary>
        /// <param name="keySize">Rozmiar klucza w bitach</param>
        /// <param name="errorDesc">Log z błędami generowania kluczy</param>
        /// <param name="privateKey">Wygenerowany klucz prywatny</param>
        /// <returns>True - jeśli wygenerowanie kluczy się powiodło, False - w przypadku niepowodzenia</returns>
        public static bool GeneratePrivateKey(int keySize, out String errorDesc, out String privateKey)
        {
            // The Polish label is the name the log uses for this call, and it must match the
            // WriteFuncOut label below so entry and exit lines pair up.
            logger.WriteFuncIn("GenerujKluczPrywatny");

            logger.WriteInParam("keySize", keySize);

            Boolean result;

            // The service always produces a public key too, but this method discards it and
            // returns only the private part.
            String publicKey;

            result = CertificateService.GenerateKeyPair(keySize, out errorDesc, out privateKey, out publicKey);

            logger.WriteOutParam("errorDesc", errorDesc);
            // The private key is logged as a hash so the secret never reaches the log file, while
            // two runs can still be compared.
            logger.WriteOutParamAsSHA256("privateKey", privateKey);

            // The conversion comes after logging, so the log holds the UTF-8 text the service
            // produced and the caller receives ANSI. Swapping the order would log the converted
            // bytes instead.
            errorDesc = Utils.Uft82Ansi(errorDesc);
            privateKey = Utils.Uft82Ansi(privateKey);

            logger.WriteFuncOut("GenerujKluczPrywatny", result);

            return result;
        }

        /// <summary>
        /// Metoda służy do generowania klucza prywatnego i publicznego. Wykorzystywana do kluczy TLS.
        /// </summary>
        /// <param name="keySize">Rozmiar klucza w bitach</param>
        /// <param name="validityDays">Liczba dni ważności certyfikatu</param>
        /// <param name="subject">Dane obszaru nazw dla wystawianego klucza</param>
        /// <param name="errorDesc">Log z błędami generowania kluczy</param>
        /// <param name="privateKey">Wygenerowany klucz prywatny</param>
        /// <param name="publicKey">Wygenerowany klucz publiczny</param>
        /// <returns>True - jeśli wygenerowanie kluczy się powiodło, False - w przypadku niepowodzenia</returns>
        public static bool GenerateTLSKeyPair(int keySize, int validityDays, String subject, out String errorDesc, out String privateKey, out String publicKey)
        {
            logger.WriteFuncIn("GenerujKluczeTLS");

            logger.WriteInParam("keySize", keySize);
            logger.WriteInParam("validityDays", validityDays);
            logger.WriteInParam("subject", subject);

            // The subject and validity period are passed through unchanged. Their format and range
            // are checked, if at all, by CertificateService.
            Boolean result = CertificateService.GenerateTLSKeyPair(keySize, validityDays, subject, out errorDesc, out privateKey, out publicKey);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParamAsSHA256("privateKey", privateKey);
            // Unlike the private key, the public key is logged in full because it is not secret.
            logger.WriteOutParam("publicKey", publicKey);

            errorDesc = Utils.Uft82Ansi(errorDesc);
            privateKey = Utils.Uft82Ansi(privateKey);
            publicKey = Utils.Uft82Ansi(publicKey);

            logger.WriteFuncOut("GenerujKluczeTLS", result);

            return result;
        }

        /// <summary>
        /// Produces a signing request for an existing private key and subject.
        /// </summary>
        public static bool GenerateCSR(String privateKey, String subject, out String errorDesc, out String csr)
        {
            logger.WriteFuncIn("GenerujCSR");

            // The incoming private key is hashed before logging, the same as generated keys
            // elsewhere.
            logger.WriteInParamAsSHA256("privateKey", privateKey);
            logger.WriteInParam("subject", subject);

            // The third argument is fixed to false for every caller of this method.
            Boolean result = CertificateService.GenerateCSR(privateKey, subject, false, out errorDesc, out csr);

            logger.WriteOutParam("errorDesc", errorDesc);
            // The CSR holds only public data, so it is logged as plain text.
            logger.WriteOutParam("csr", csr);

            errorDesc = Utils.Uft82Ansi(errorDesc);
            csr = Utils.Uft82Ansi(csr);

            logger.WriteFuncOut("GenerujCSR", result);

            return result;
        }

        /// <summary>
        /// Metoda służy do utworzenia kompletnej ścieżki certyfikacji
        /// </summary>
        /// <param name="privateKey">Klucz prywatny użytkownika</param>
        /// <param name="password">Hasło</param>
        /// <param name="signedPublicKey">Wystawiony do certyfikatu klucz publiczny użytkownika</param>
        /// <param name="friendlyName">Przyjazna nazwa</param>
        /// <param name="rootCAPublicKey">Klucz publiczny certyfikatu CA Root</param>
        /// <param name="subCAPublicKey">Klucz publiczny certyfikatu CA Sub</param>
        /// <param name="errorDesc">Log z błędami generowania certyfikatu</param>
        /// <param name="completeCert">Certyfikat utworzony klucz prywatny, certyfikat dorleNor, certyfikat CA Sub, certyfikat CA Root</param>
        /// <returns>True - jeśli utworzenie pełnej ścieżki certyfikacji się powiodło, False - w przypadku niepowodzenia</returns>
        public static bool GenerateP12(String privateKey, String password, String signedPublicKey, String friendlyName, String rootCAPublicKey, String subCAPublicKey, out String errorDesc, out String completeCert)
        {
            logger.WriteFuncIn("GenerujCertyfikatP12");

            logger.WriteInParamAsSHA256("privateKey", privateKey);
            // The bundle password is logged only as a hash, never in plain text.
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("signedPublicKey", signedPublicKey);
            logger.WriteInParam("friendlyName", friendlyName);
            logger.WriteInParam("rootCAPublicKey", rootCAPublicKey);
            logger.WriteInParam("subCAPublicKey", subCAPublicKey);

            Boolean result = CertificateService.GenerateP12(privateKey, password, signedPublicKey, friendlyName, rootCAPublicKey, subCAPublicKey, out errorDesc, out completeCert);

            logger.WriteOutParam("errorDesc", errorDesc);
            // The finished bundle contains the private key, so it is hashed rather than logged.
            logger.WriteOutParamAsSHA256("completeCert", completeCert);

            errorDesc = Utils.Uft82Ansi(errorDesc);
            // The bundle is converted like any other text output, so the caller receives it in
            // ANSI form.
            completeCert = Utils.Uft82Ansi(completeCert);

            logger.WriteFuncOut("GenerujCertyfikatP12", result);

            return result;
        }

        /// <summary>
        /// Reads certificate details from a PEM string. The details are returned as text produced
        /// by CertificateService.
        /// </summary>
        public static bool GetPublicKeyData(String pem, out String thumbprint, out String serialNumber, out String subject, out String issuer, out String validFrom, out String validTo, out String errorDesc)
        {
            logger.WriteFuncIn("PobierzDaneKluczaPublicznego");

            // The PEM input is logged in full because it is expected to hold public data only.
            logger.WriteInParam("pem", pem);

            Boolean result = CertificateService.GetPublicKeyData(pem, out thumbprint, out serialNumber, out subject, out issuer, out validFrom, out validTo, out errorDesc);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("thumbprint", thumbprint);
            logger.WriteOutParam("serialNumber", serialNumber);
            logger.WriteOutParam("subject", subject);
            logger.WriteOutParam("issuer", issuer);
            logger.WriteOutParam("validFrom", validFrom);
            logger.WriteOutParam("validTo", validTo);

            // Only errorDesc is converted here. Thumbprint, serial number, subject, issuer and
            // dates are returned in the form the service produced, so a non-ASCII subject or
            // issuer reaches the caller without ANSI conversion.
            errorDesc = Utils.Uft82Ansi(errorDesc);

            logger.WriteFuncOut("PobierzDaneKluczaPublicznego", result);

            return result;
        }

        /// <summary>
        /// Metoda używana do sprawdzania kluczy certyfikatów przeznaczonych dla postgresql
        /// </summary>
        /// <param name="publicKeyPem">Klucz publiczny pobierany z pliku o roz.crt</param>
        /// <param name="privateKeyPem">Klucz prywatny pobierany z rozkodowanego pliku o roz.key</param>
        /// <param name="caPublicKeyPem">Klucz publiczny głównego certyfikatu CA pobierany z pliku o roz.crt</param>
        /// <param name="checkExtUsageAsClientTLS">Czy sprawdzać obecność wymaganych rozszerzeń zastosowania klucza jako TlsWebClientAuthentication</param>
        /// <param name="checkExtUsageAsServerTLS">Czy sprawdzać obecność wymaganych rozszerzeń zastosowania klucza jako TlsWebServerAuthentication</param>
        /// <param name="thumbprint">Thumbprint klucza</param>
        /// <param name="serialNumber">Numer seryjny klucza</param>
        /// <param name="subject">Dane dotyczące podmiotu klucza</param>
        /// <param name="issuer">Dane dotyczące wydawcy klucza</param>
        /// <param name="validFrom">Data rozpoczęcia ważności certyfikatu</param>
        /// <param name="validTo">Data zakończenia ważności certyfikatu</param>
        /// <param name="errorDesc">Treść informująca o błędzie</param>
        public static bool CheckPostgreSQLKeys(String publicKeyPem, String privateKeyPem, String caPublicKeyPem, bool checkExtUsageAsClientTLS, bool checkExtUsageAsServerTLS, out String thumbprint, out String serialNumber, out String subject, out String issuer, out String validFrom, out String validTo, out String errorDesc)
        {
            // The label is separate from the method name and must stay equal to the WriteFuncOut
            // label below.
            logger.WriteFuncIn("SprawdzKluczePostgresql");

            logger.WriteInParam("publicKeyPem", publicKeyPem);
            // Only the private key is hashed. The certificate and CA PEM strings are logged as
            // given.
            logger.WriteInParamAsSHA256("privateKeyPem", privateKeyPem);
            logger.WriteInParam("caPublicKeyPem", caPublicKeyPem);
            logger.WriteInParam("checkExtUsageAsClientTLS", checkExtUsageAsClientTLS);
            logger.WriteInParam("checkExtUsageAsServerTLS", checkExtUsageAsServerTLS);

            // Both extended-usage flags are passed through as given, so the caller decides whether
            // client usage, server usage or both are required.
            Boolean result = CertificateService.CheckPostgreSQLKeys(publicKeyPem, privateKeyPem, caPublicKeyPem,
                checkExtUsageAsClientTLS, checkExtUsageAsServerTLS, out thumbprint, out serialNumber, out subject,
                out issuer, out validFrom, out validTo, out errorDesc);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("thumbprint", thumbprint);
            logger.WriteOutParam("serialNumber", serialNumber);
            logger.WriteOutParam("subject", subject);
            logger.WriteOutParam("issuer", issuer);
            logger.WriteOutParam("validFrom", validFrom);
            logger.WriteOutParam("validTo", validTo);

            // As in GetPublicKeyData, only errorDesc is converted. The certificate details are
            // returned as the service produced them.
            errorDesc = Utils.Uft82Ansi(errorDesc);

            logger.WriteFuncOut("SprawdzKluczePostgresql", result);

            return result;
        }
    }
}
