using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Odczyt certyfikatów i kluczy oraz weryfikacja łańcucha certyfikacji.
    /// </summary>
    public static class CertificateHelper
    {
        /// <summary>
        /// Usuwa nagłówki PEM (-----BEGIN ...----- / -----END ...-----) i białe znaki, zostawiając sam Base64.
        /// </summary>
        public static string RemovePublicKeyHeaders(string publicKey)
        {
            return Regex.Replace(Regex.Replace(publicKey ?? string.Empty, "-----(BEGIN|END)[^-]*-----", string.Empty), @"\s", string.Empty);
        }

        /// <summary>
        /// Wczytuje certyfikat (PKCS#12 lub sam certyfikat). Zwraca null i opis błędu w errorDesc, gdy się nie uda
        /// lub gdy wymagany jest klucz prywatny, a certyfikat go nie ma. Klucz pobierany jest przez GetRSAPrivateKey /
        /// GetECDsaPrivateKey, które obsługują każdą funkcję skrótu (shaHash), więc nie trzeba zmieniać dostawcy.
        /// </summary>
        public static X509Certificate2 ReadCertificate(byte[] certFileRaw, string password, ref string errorDesc, bool exportable, bool withPrivateKey, int shaHash)
        {
            try
            {
                var flags = exportable ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet;
                var cert = new X509Certificate2(certFileRaw, password, flags);
                if (withPrivateKey && !cert.HasPrivateKey)
                {
                    errorDesc = "Certyfikat nie zawiera klucza prywatnego.";
                    return null;
                }

                return cert;
            }
            catch (Exception ex)
            {
                errorDesc = "Błąd odczytu certyfikatu: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Jak ReadCertificate dla bajtów, z certyfikatem podanym w Base64.
        /// </summary>
        public static X509Certificate2 ReadCertificate(string certBase64, string password, ref string errorDesc, bool exportable, bool withPrivateKey, int shaHash)
        {
            byte[] certFileRaw;
            try
            {
                certFileRaw = Convert.FromBase64String(certBase64 ?? string.Empty);
            }
            catch (FormatException)
            {
                errorDesc = "Certyfikat nie jest poprawnym ciągiem Base64.";
                return null;
            }

            return ReadCertificate(certFileRaw, password, ref errorDesc, exportable, withPrivateKey, shaHash);
        }

        /// <summary>
        /// Sprawdza, czy certyfikat (certificate) ma łańcuch certyfikacji prowadzący do wskazanego certyfikatu wystawcy (caCertificate).
        /// Przy negatywnej weryfikacji rzuca CheckTrustCertException.
        /// </summary>
        public static bool CheckTrustCert(X509Certificate2 caCertificate, X509Certificate2 certificate, X509VerificationFlags verificationFlags)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = verificationFlags | X509VerificationFlags.AllowUnknownCertificateAuthority;
                chain.ChainPolicy.ExtraStore.Add(caCertificate);

                if (!chain.Build(certificate))
                {
                    throw new CheckTrustCertException(string.Join("; ", chain.ChainStatus.Select(x => x.StatusInformation.Trim())));
                }

                if (!chain.ChainElements.Cast<X509ChainElement>().Any(x => x.Certificate.Thumbprint == caCertificate.Thumbprint))
                {
                    throw new CheckTrustCertException($"Certyfikat '{certificate.Subject}' nie został wystawiony przez '{caCertificate.Subject}'.");
                }

                return true;
            }
        }

        /// <summary>
        /// Jak CheckTrustCert, ale zamiast wyjątku zwraca false z opisem w errorDesc.
        /// </summary>
        public static bool CheckTrustCertWithoutException(X509Certificate2 caCertificate, X509Certificate2 certificate, out string errorDesc, X509VerificationFlags verificationFlags)
        {
            errorDesc = null;
            try
            {
                return CheckTrustCert(caCertificate, certificate, verificationFlags);
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
                return false;
            }
        }
    
        /// <summary>
        /// Podstawowe dane certyfikatu. accountId i licenceId to atrybuty UID i OU podmiotu (null, gdy ich brak).
        /// </summary>
        public static (string thumbprint, string serialNumber, string subject, string issuer, string validFrom, string validTo, string accountId, string licenceId) GetCertBaseData(X509Certificate2 certificate)
        {
            var subject = Org.BouncyCastle.Asn1.X509.X509Name.GetInstance(certificate.SubjectName.RawData);
            return (certificate.Thumbprint, certificate.SerialNumber, certificate.Subject, certificate.Issuer,
                certificate.NotBefore.ToString("yyyy-MM-dd HH:mm:ss"), certificate.NotAfter.ToString("yyyy-MM-dd HH:mm:ss"),
                subject.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.UID).Cast<string>().FirstOrDefault(),
                subject.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.OU).Cast<string>().FirstOrDefault());
        }
    
        /// <summary>
        /// Certyfikat (PKCS#12) do komunikacji; withPrivateKey wymaga klucza prywatnego.
        /// </summary>
        public static X509Certificate2 GetCert(byte[] certFileRaw, string password, ref string errorDesc, bool withPrivateKey)
        {
            return ReadCertificate(certFileRaw, password, ref errorDesc, true, withPrivateKey, 1);
        }
    
        /// <summary>
        /// Dane osoby z certyfikatu podpisu: imię (G lub pierwsze słowo CN), nazwisko (SN lub reszta CN), numer seryjny
        /// podmiotu (SERIALNUMBER) i - dla numeru PNOPL-... - PESEL z datą urodzenia i płcią.
        /// </summary>
        public static bool GetSignedDocUserData(X509Certificate2 certificate, ref string serialNumber, ref string firstName, ref string lastName,
            ref string PESEL, ref string dateOfBirth, ref char gender, ref string errorDesc)
        {
            try
            {
                var subject = Org.BouncyCastle.Asn1.X509.X509Name.GetInstance(certificate.SubjectName.RawData);
                string Value(Org.BouncyCastle.Asn1.DerObjectIdentifier oid) => subject.GetValueList(oid).Cast<string>().FirstOrDefault();
                string[] commonName = (Value(Org.BouncyCastle.Asn1.X509.X509Name.CN) ?? string.Empty).Split(new[] { ' ' }, 2);
                firstName = Value(Org.BouncyCastle.Asn1.X509.X509Name.GivenName) ?? commonName[0];
                lastName = Value(Org.BouncyCastle.Asn1.X509.X509Name.Surname) ?? (commonName.Length > 1 ? commonName[1] : null);
                serialNumber = Value(Org.BouncyCastle.Asn1.X509.X509Name.SerialNumber);
                if (serialNumber != null && serialNumber.StartsWith("PNOPL-", StringComparison.OrdinalIgnoreCase))
                {
                    PESEL = serialNumber.Substring(6);
                    var data = Utils.ParsePESEL(PESEL);
                    if (data != null)
                    {
                        dateOfBirth = data.DateOfBirth.ToString("yyyy-MM-dd");
                        gender = data.Gender;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorDesc = "Wystąpił błąd podczas pobierania danych z certyfikatu: " + ex.Message;
                return false;
            }
        }
    }
}
