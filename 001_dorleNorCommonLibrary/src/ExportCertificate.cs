/*
 * Provides certificate and key operations for callers that read results from out parameters. These
 * cover generating an RSA private key, TLS keys with a validity period and subject, a CSR from a
 * private key, and password-protected P12 bundles, plus reading or checking certificate details.
 * Each method logs its label and inputs, calls the matching CertificateService method and logs the
 * outputs, writing private keys, passwords and finished bundles only as SHA-256 hashes. It returns
 * the service's result unchanged. Most methods then pass errorDesc, and some also their other text
 * outputs, through Utils.Uft82Ansi after logging, so the log holds the values from before that
 * conversion.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Security.Principal;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Logika biznesowa modułu Certyfikatów.
    /// </summary>
    public class ExportCertificate
    {
        /// <summary>
        /// One logger is shared by every method and is created once when the class is first used.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        #region GenerujKluczPrywatny

        /// <summary>
        /// Generuje nową parę kluczy RSA.
        /// </summary>
        public static bool GeneratePrivateKey(int keySize, out string errorDesc, out string privateKey)
        {
            // Log entries use this label, not the method name.
            logger.WriteFuncIn("GenerujKluczPrywatny");
            logger.WriteInParam(nameof(keySize), keySize);

            bool result;

            // The public key produced alongside is discarded, so only the private key reaches the
            // caller.
            result = CertificateService.GenerateKeyPair(keySize, out errorDesc, out privateKey, out string publicKey);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            // The hash is taken before the conversion below, so the logged hash matches the
            // service's text, not necessarily the returned one.
            logger.WriteOutParamAsSHA256(nameof(privateKey), privateKey);

            // The conversion runs after logging, on success and failure alike.
            errorDesc = Utils.Uft82Ansi(errorDesc);
            privateKey = Utils.Uft82Ansi(privateKey);

            logger.WriteFuncOut("GenerujKluczPrywatny", result);
            return result;
        }

        #endregion

        #region GenerujKluczeTLS

        /// <summary>
        /// Generuje klucze TLS dla bazy danych Postgres
        /// </summary>
        public static bool GenerateTLSKeyPair(int keySize, int validityDays, string subject, out string errorDesc, out string privateKey, out string publicKey)
        {
            // Each wrapper brackets its work with FuncIn and FuncOut entries, the second carrying
            // the boolean result. A FuncIn with no matching FuncOut means the service threw,
            // because nothing here catches exceptions.
            logger.WriteFuncIn("GenerujKluczeTLS");
            logger.WriteInParam(nameof(keySize), keySize);
            logger.WriteInParam(nameof(validityDays), validityDays);
            logger.WriteInParam(nameof(subject), subject);

            // The key size, validity in days and subject go straight to the service. Nothing is
            // range-checked here, so any rules on them belong to the service.
            var result = CertificateService.GenerateTLSKeyPair(keySize, validityDays, subject, out errorDesc, out privateKey, out publicKey);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            // The private key is logged only as a hash, while the public key below is logged in
            // full.
            logger.WriteOutParamAsSHA256(nameof(privateKey), privateKey);
            logger.WriteOutParam(nameof(publicKey), publicKey);

            errorDesc = Utils.Uft82Ansi(errorDesc);
            privateKey = Utils.Uft82Ansi(privateKey);
            // All three text outputs are converted, unlike the two detail-reading methods below,
            // which convert only errorDesc.
            publicKey = Utils.Uft82Ansi(publicKey);

            logger.WriteFuncOut("GenerujKluczeTLS", result);
            return result;
        }

        #endregion

        #region GenerujCSR

        /// <summary>
        /// Generuje żądanie CSR z klucza prywatnego.
        /// </summary>
        /// <param name="privateKey">Klucz prywatny</param>
        /// <param name="subject">Podmiot w schemacie O=%nazwa_podmiotu%,CN=%imie_nazwisko_identyfikator_szyfrujacy%</param>
        public static bool GenerateCSR(string privateKey, string subject, out string errorDesc, out string csr)
        {
            logger.WriteFuncIn("GenerujCSR");
            logger.WriteInParamAsSHA256(nameof(privateKey), privateKey);
            logger.WriteInParam(nameof(subject), subject);

            var result = CertificateService.GenerateCSR(privateKey, subject, false, out errorDesc, out csr);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            // The CSR is logged in full, since a signing request holds the subject and public key
            // but no private key.
            logger.WriteOutParam(nameof(csr), csr);

            errorDesc = Utils.Uft82Ansi(errorDesc);
            csr = Utils.Uft82Ansi(csr);

            logger.WriteFuncOut("GenerujCSR", result);
            return result;
        }

        #endregion

        #region GenerujCertyfikatP12  

        /// <summary>
        /// Generuje certyfikat P12
        /// </summary>
        /// <param name="privateKey">Klucz prywatny</param>
        /// <param name="password">Hasło</param>
        /// <param name="signedPublicKey">Podpisany klucz publiczny Szyfratora</param>
        /// <param name="friendlyName">Nazwa</param>
        /// <param name="rootCAPublicKey">Klucz publiczny CA</param>
        /// <param name="subCAPublicKey">Klucz publiczny SubCA</param>
        /// <param name="completeCert">Otrzymany certyfikat szyfrujący</param>
        public static bool GenerateP12(string privateKey,
                                       string password,
                                       string signedPublicKey,
                                       string friendlyName,
                                       string rootCAPublicKey,
                                       string subCAPublicKey,
                                       out string errorDesc, out string completeCert)
        {
            // The private key and the bundle password are hashed in the log, while the signed key,
            // the friendly name and both CA keys are logged as is.
            logger.WriteFuncIn("GenerujCertyfikatP12");
            logger.WriteInParamAsSHA256(nameof(privateKey), privateKey);
            logger.WriteInParamAsSHA256(nameof(password), password);
            logger.WriteInParam(nameof(signedPublicKey), signedPublicKey);
            logger.WriteInParam(nameof(friendlyName), friendlyName);
            logger.WriteInParam(nameof(rootCAPublicKey), rootCAPublicKey);
            logger.WriteInParam(nameof(subCAPublicKey), subCAPublicKey);

            // Nothing is checked here, so whether any input may be empty, such as the sub-CA key,
            // is decided by the service.
            var result = CertificateService.GenerateP12(privateKey, password, signedPublicKey, friendlyName, rootCAPublicKey, subCAPublicKey,
                out errorDesc, out completeCert);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            // The finished bundle is logged only as a hash because it is built from the private
            // key.
            logger.WriteOutParamAsSHA256(nameof(completeCert), completeCert);

            errorDesc = Utils.Uft82Ansi(errorDesc);
            completeCert = Utils.Uft82Ansi(completeCert);

            logger.WriteFuncOut("GenerujCertyfikatP12", result);
            return result;
        }

        /// <summary>
        /// Generuje certyfikat P12
        /// </summary>
        /// <param name="privateKey">Klucz prywatny</param>
        /// <param name="password">Hasło</param>
        /// <param name="signedPublicKey">Podpisany klucz publiczny Szyfratora</param>
        /// <param name="friendlyName">Nazwa</param>
        /// <param name="rootCAPublicKey">Klucz publiczny CA</param>
        /// <param name="subCAPublicKey">Klucz publiczny SubCA</param>
        /// <param name="completeCert">Otrzymany certyfikat szyfrujący</param>
        public static bool GenerateCertificateP12([MarshalAs(UnmanagedType.LPWStr)] string privateKey,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string privateKeyPassword,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string password,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string signedPublicKey,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string friendlyName,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string rootCAPublicKey,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string subCAPublicKey,
                                                  [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
                                                  [MarshalAs(UnmanagedType.LPWStr)] out string completeCert)
        {
            // This call is logged under its own label, so it can be told apart from GenerateP12 in
            // the log.
            logger.WriteFuncIn("GenerujCertyfikatP12V2");
            logger.WriteInParamAsSHA256(nameof(privateKey), privateKey);
            logger.WriteInParamAsSHA256(nameof(privateKeyPassword), privateKeyPassword);
            logger.WriteInParamAsSHA256(nameof(password), password);
            logger.WriteInParam(nameof(signedPublicKey), signedPublicKey);
            logger.WriteInParam(nameof(friendlyName), friendlyName);
            logger.WriteInParam(nameof(rootCAPublicKey), rootCAPublicKey);
            logger.WriteInParam(nameof(subCAPublicKey), subCAPublicKey);

            // This method differs from GenerateP12 by the extra privateKeyPassword, which is
            // forwarded to a second service overload, and by the MarshalAs attributes on every
            // string.
            var result = CertificateService.GenerateP12(privateKey, privateKeyPassword, password, signedPublicKey, friendlyName, rootCAPublicKey, subCAPublicKey,
                out errorDesc, out completeCert);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParamAsSHA256(nameof(completeCert), completeCert);

            // errorDesc and completeCert are returned exactly as the service produced them, with
            // no Uft82Ansi step.
            logger.WriteFuncOut("GenerujCertyfikatP12V2", result);
            return result;
        }

        #endregion

        #region PobierzDaneKluczaPublicznego
        
        /// <summary>
        /// Pobiera dane klucza publicznego
        /// </summary>
        /// <param name="pem">klucz publiczny</param>
        /// <param name="thumbprint">thumbprint</param>
        /// <param name="serialNumber">serialNumber</param>
        /// <param name="subject">subject</param>
        /// <param name="issuer">issuer</param>
        /// <param name="validFrom">validFrom</param>
        /// <param name="validTo">validTo</param>
        public static bool GetPublicKeyData(string pem, 
             out string thumbprint, out string serialNumber, out string subject, out string issuer, out string validFrom, out string validTo, out string errorDesc)
        {
            logger.WriteFuncIn("PobierzDaneKluczaPublicznego");
            // The input PEM is logged as is, not hashed.
            logger.WriteInParam(nameof(pem), pem);

            // All six certificate details come back as strings, so any date or number formatting
            // comes from the service, not from here.
            var result = CertificateService.GetPublicKeyData(
                pem, out thumbprint, out serialNumber, out subject, out issuer, out validFrom, out validTo, out errorDesc);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(thumbprint), thumbprint);
            logger.WriteOutParam(nameof(serialNumber), serialNumber);
            logger.WriteOutParam(nameof(subject), subject);
            logger.WriteOutParam(nameof(issuer), issuer);
            logger.WriteOutParam(nameof(validFrom), validFrom);
            logger.WriteOutParam(nameof(validTo), validTo);

            // Only errorDesc is converted. The thumbprint, serial number, subject, issuer and
            // dates are returned as the service produced them.
            errorDesc = Utils.Uft82Ansi(errorDesc);

            logger.WriteFuncOut("PobierzDaneKluczaPublicznego", result);
            return result;
        }

        #endregion

        #region SprawdzKluczePostgresql

        /// <summary>
        /// Sprawdza czy klucze prywatny i publiczny dla TLS Postgresql są poprawne
        /// </summary>
        /// <param name="publicKeyPem">klucz publiczny wygenerowany</param>
        /// <param name="privateKeyPem">klucz prywatny wygenerowany</param>
        /// <param name="caPublicKeyPem">klucz publiczny CA</param>
        /// <param name="checkExtUsageAsClientTLS">oczekiwane wartości ClientAuth</param>
        /// <param name="checkExtUsageAsServerTLS">oczekiwane wartości ServerAuth</param>
        /// <param name="thumbprint">thumbprint</param>
        /// <param name="serialNumber">serialNumber</param>
        /// <param name="subject">subject</param>
        /// <param name="issuer">issuer</param>
        /// <param name="validFrom">validFrom</param>
        /// <param name="validTo">validTo</param>
        public static bool CheckPostgreSQLKeys(string publicKeyPem, string privateKeyPem, string caPublicKeyPem,
            bool checkExtUsageAsClientTLS, bool checkExtUsageAsServerTLS,
            out string thumbprint, out string serialNumber, out string subject, out string issuer, out string validFrom, out string validTo, out string errorDesc)
        {
            // The two usage flags are forwarded to the service untouched. This method only logs
            // around the check.
            logger.WriteFuncIn("SprawdzKluczePostgresql");
            logger.WriteInParam(nameof(publicKeyPem), publicKeyPem);
            // Only the private key is hashed in the log, while the public and CA keys are logged
            // in full.
            logger.WriteInParamAsSHA256(nameof(privateKeyPem), privateKeyPem);
            logger.WriteInParam(nameof(caPublicKeyPem), caPublicKeyPem);
            logger.WriteInParam(nameof(checkExtUsageAsClientTLS), checkExtUsageAsClientTLS);
            logger.WriteInParam(nameof(checkExtUsageAsServerTLS), checkExtUsageAsServerTLS);

            // A failed check is reported as false with errorDesc set. The detail outputs are still
            // logged below on either outcome.
            var result = CertificateService.CheckPostgreSQLKeys(publicKeyPem, privateKeyPem, caPublicKeyPem,
                checkExtUsageAsClientTLS, checkExtUsageAsServerTLS,
                out thumbprint, out serialNumber, out subject, out issuer, out validFrom, out validTo, out errorDesc);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(thumbprint), thumbprint);
            logger.WriteOutParam(nameof(serialNumber), serialNumber);
            logger.WriteOutParam(nameof(subject), subject);
            logger.WriteOutParam(nameof(issuer), issuer);
            logger.WriteOutParam(nameof(validFrom), validFrom);
            logger.WriteOutParam(nameof(validTo), validTo);

            // As in GetPublicKeyData, only errorDesc is converted, and the certificate details are
            // returned unchanged.
            errorDesc = Utils.Uft82Ansi(errorDesc);

            logger.WriteFuncOut("SprawdzKluczePostgresql", result);
            return result;
        }
        
        #endregion
    }
}
