/*
 * Wraps BouncyCastle to create RSA key pairs and self-signed TLS certificates, build PKCS#10
 * requests and PKCS#12 bundles, and read or check X.509 certificates. Keys and certificates come
 * in and go out as PEM text, and P12 bundles go out as Base64. The public methods that do the work
 * clear their out values and run inside a try. They return true on success; on any exception they
 * put its message in errorDesc and return false. Input keys pass through ReadKeyPair and
 * certificates through ReadCertificate, which throw on empty or unsupported input so that this
 * pattern reports it.
 */
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Generowanie kluczy, żądań CSR i paczek P12 oraz odczyt i sprawdzanie certyfikatów (BouncyCastle).
    /// Klucze i certyfikaty przyjmowane i zwracane są w PEM; P12 w Base64.
    /// </summary>
    internal static class CertificateService
    {
        /// <summary>
        /// Creates a fresh RSA pair of keySize bits. The private key text is written from the whole
        /// pair, and the public key is written alone.
        /// </summary>
        public static bool GenerateKeyPair(int keySize, out string errorDesc, out string privateKey, out string publicKey)
        {
            // The chained assignment gives every out value a definite null. On the failure path
            // only errorDesc is then set.
            errorDesc = privateKey = publicKey = null;
            try
            {
                var keyPair = GenerateRsaKeyPair(keySize);
                privateKey = ToPem(keyPair);
                publicKey = ToPem(keyPair.Public);
                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Klucz prywatny i samopodpisany certyfikat TLS (serwer i klient) ważny validityDays dni.
        /// </summary>
        public static bool GenerateTLSKeyPair(int keySize, int validityDays, string subject, out string errorDesc, out string privateKey, out string publicKey)
        {
            errorDesc = privateKey = publicKey = null;
            try
            {
                var keyPair = GenerateRsaKeyPair(keySize);
                var name = new X509Name(subject);
                var generator = new X509V3CertificateGenerator();
                // BigInteger(64, random) gives a value from 0 to 2^64−1, and adding one shifts it
                // to 1..2^64. The serial is therefore always positive and never zero.
                generator.SetSerialNumber(new BigInteger(64, new SecureRandom()).Add(BigInteger.One));
                generator.SetIssuerDN(name);
                generator.SetSubjectDN(name);
                // The start is set five minutes before now, so peers whose clocks run slightly
                // behind still accept the certificate at once.
                generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
                // All times are in UTC. For example, validityDays = 365 gives a certificate that
                // expires one year after generation.
                generator.SetNotAfter(DateTime.UtcNow.AddDays(validityDays));
                generator.SetPublicKey(keyPair.Public);
                // The critical BasicConstraints marks the certificate as a CA. Together with
                // KeyCertSign below, this lets the same certificate sign other certificates.
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment | KeyUsage.KeyCertSign));
                // The non-critical extended key usage lists both serverAuth and clientAuth, so
                // CheckPostgreSQLKeys accepts this certificate with either flag set.
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth, KeyPurposeID.id_kp_clientAuth));
                // Issuer and subject are the same name and the signature uses the pair's own
                // private key, so the result is self-signed.
                var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private));

                privateKey = ToPem(keyPair);
                publicKey = ToPem(certificate);
                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Żądanie CSR (PKCS#10) dla klucza prywatnego; withoutHeaders zwraca sam Base64 bez nagłówków PEM.
        /// </summary>
        public static bool GenerateCSR(string privateKey, string subject, bool withoutHeaders, out string errorDesc, out string csr)
        {
            errorDesc = csr = null;
            try
            {
                // No password is passed, so this method can only use private keys that are not
                // encrypted.
                var keyPair = ReadKeyPair(privateKey, null);
                // The signature algorithm follows the key type (ECDSA or RSA). The attributes are
                // null, so the request asks for no extensions.
                var request = new Pkcs10CertificationRequest(SignatureAlgorithmFor(keyPair.Private), new X509Name(subject), keyPair.Public, null, keyPair.Private);
                // With withoutHeaders set, the output is the DER bytes as one Base64 line.
                // Otherwise it is PEM with header, footer and wrapped lines.
                csr = withoutHeaders ? Convert.ToBase64String(request.GetEncoded()) : ToPem(request);
                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// This overload passes a null key password, so the private key must be unencrypted PEM.
        /// </summary>
        public static bool GenerateP12(string privateKey, string password, string signedPublicKey, string friendlyName, string rootCAPublicKey, string subCAPublicKey, out string errorDesc, out string completeCert)
        {
            return GenerateP12(privateKey, null, password, signedPublicKey, friendlyName, rootCAPublicKey, subCAPublicKey, out errorDesc, out completeCert);
        }

        /// <summary>
        /// Paczka P12 (Base64) z kluczem prywatnym (zaszyfrowanym hasłem privateKeyPassword, gdy podane) i ścieżką certyfikacji:
        /// certyfikat użytkownika, SubCA (gdy podany), Root CA.
        /// </summary>
        public static bool GenerateP12(string privateKey, string privateKeyPassword, string password, string signedPublicKey, string friendlyName, string rootCAPublicKey, string subCAPublicKey, out string errorDesc, out string completeCert)
        {
            errorDesc = completeCert = null;
            try
            {
                var keyPair = ReadKeyPair(privateKey, privateKeyPassword);
                var certificate = ReadCertificate(signedPublicKey);
                // The key is matched to the certificate before anything is built, so a mismatched
                // pair yields a specific message instead of a bundle.
                if (!certificate.GetPublicKey().IsAssociatedWithPrivateKey(keyPair.Private))
                {
                    errorDesc = "Klucz prywatny nie odpowiada certyfikatowi.";
                    return false;
                }

                // The chain order is user certificate, SubCA, Root CA, and empty entries are
                // dropped. For example, an empty subCAPublicKey gives a two-entry chain of user
                // then root. The user certificate is parsed again here as the chain's first entry.
                var chain = new[] { signedPublicKey, subCAPublicKey, rootCAPublicKey }
                    .Where(x => Utils.HasValue(x, true))
                    .Select(x => new X509CertificateEntry(ReadCertificate(x)))
                    .ToArray();

                var store = new Pkcs12StoreBuilder().Build();
                // friendlyName becomes the alias of the single key entry in the store.
                store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(keyPair.Private), chain);
                using (var stream = new MemoryStream())
                {
                    // A null password is replaced by an empty one, so the bundle is always
                    // written.
                    store.Save(stream, (password ?? string.Empty).ToCharArray(), new SecureRandom());
                    completeCert = Convert.ToBase64String(stream.ToArray());
                }

                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Parses one certificate and returns only its descriptive fields. It performs no validity
        /// or trust checks.
        /// </summary>
        public static bool GetPublicKeyData(string pem, out string thumbprint, out string serialNumber, out string subject, out string issuer, out string validFrom, out string validTo, out string errorDesc)
        {
            thumbprint = serialNumber = subject = issuer = validFrom = validTo = errorDesc = null;
            try
            {
                GetData(ReadCertificate(pem), out thumbprint, out serialNumber, out subject, out issuer, out validFrom, out validTo);
                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Sprawdza certyfikat TLS PostgreSQL: wystawienie przez CA, ważność, zgodność z kluczem prywatnym
        /// i (na życzenie) rozszerzone użycie klucza jako klient/serwer TLS.
        /// </summary>
        public static bool CheckPostgreSQLKeys(string publicKeyPem, string privateKeyPem, string caPublicKeyPem, bool checkExtUsageAsClientTLS, bool checkExtUsageAsServerTLS,
            out string thumbprint, out string serialNumber, out string subject, out string issuer, out string validFrom, out string validTo, out string errorDesc)
        {
            thumbprint = serialNumber = subject = issuer = validFrom = validTo = errorDesc = null;
            try
            {
                var certificate = ReadCertificate(publicKeyPem);
                // The descriptive fields are extracted first. They therefore stay filled even when
                // a later check fails or throws; only errorDesc marks the failure.
                GetData(certificate, out thumbprint, out serialNumber, out subject, out issuer, out validFrom, out validTo);

                var keyPair = ReadKeyPair(privateKeyPem, null);
                var caCertificate = ReadCertificate(caPublicKeyPem);

                // Any exception from the signature check becomes one fixed message. Only the
                // direct signature by the given CA key is checked, not a longer chain.
                try
                {
                    certificate.Verify(caCertificate.GetPublicKey());
                }
                catch (Exception)
                {
                    errorDesc = "Certyfikat nie został wystawiony przez wskazane CA.";
                    return false;
                }

                // IsValidNow compares the current time with the certificate's NotBefore and
                // NotAfter.
                if (!certificate.IsValidNow)
                {
                    errorDesc = "Certyfikat nie jest ważny.";
                    return false;
                }

                if (!certificate.GetPublicKey().IsAssociatedWithPrivateKey(keyPair.Private))
                {
                    errorDesc = "Klucz prywatny nie odpowiada certyfikatowi.";
                    return false;
                }

                // The result is null when the certificate has no extended key usage, so each check
                // treats null as missing. The two flags are independent, and with both set both
                // purposes are required.
                var extUsage = certificate.GetExtendedKeyUsage();
                if (checkExtUsageAsClientTLS && (extUsage == null || !extUsage.Contains(KeyPurposeID.id_kp_clientAuth)))
                {
                    errorDesc = "Certyfikat nie ma rozszerzenia użycia klucza TlsWebClientAuthentication.";
                    return false;
                }

                if (checkExtUsageAsServerTLS && (extUsage == null || !extUsage.Contains(KeyPurposeID.id_kp_serverAuth)))
                {
                    errorDesc = "Certyfikat nie ma rozszerzenia użycia klucza TlsWebServerAuthentication.";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// RSA with keySize bits from a fresh SecureRandom. The public exponent is left to the
        /// generator's default.
        /// </summary>
        private static AsymmetricCipherKeyPair GenerateRsaKeyPair(int keySize)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), keySize));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Converts the certificate to a .NET X509Certificate2 through its DER bytes. It keeps the
        /// first six values from CertificateHelper and discards the last two.
        /// </summary>
        private static void GetData(X509Certificate certificate, out string thumbprint, out string serialNumber, out string subject, out string issuer, out string validFrom, out string validTo)
        {
            (thumbprint, serialNumber, subject, issuer, validFrom, validTo, _, _) =
                CertificateHelper.GetCertBaseData(new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate.GetEncoded()));
        }

        /// <summary>
        /// Certyfikat z PEM albo z samego Base64 (DER).
        /// </summary>
        private static X509Certificate ReadCertificate(string certificate)
        {
            // Empty input throws here, and the calling method turns that into an errorDesc
            // message.
            if (!Utils.HasValue(certificate, true))
            {
                throw new ArgumentException("Brak certyfikatu.");
            }

            // Header removal turns PEM into bare Base64, while input that is already bare Base64
            // passes through to the same decode. Invalid Base64 throws a FormatException.
            return new X509CertificateParser().ReadCertificate(Convert.FromBase64String(CertificateHelper.RemovePublicKeyHeaders(certificate)));
        }

        /// <summary>
        /// Para kluczy z klucza prywatnego PEM (PKCS#1, PKCS#8 lub zaszyfrowanego hasłem).
        /// </summary>
        private static AsymmetricCipherKeyPair ReadKeyPair(string privateKey, string password)
        {
            if (!Utils.HasValue(privateKey, true))
            {
                throw new ArgumentException("Brak klucza prywatnego.");
            }

            object pem;
            using (var reader = new StringReader(privateKey))
            {
                // A PasswordFinder is supplied only when a password has a value. ReadObject
                // returns the first PEM object only.
                pem = new PemReader(reader, Utils.HasValue(password) ? new PasswordFinder(password) : null).ReadObject();
            }

            // PKCS#1 RSA keys are read as a full pair. PKCS#8 and decrypted keys may come back as
            // a private key alone, so the public half is rebuilt below.
            switch (pem)
            {
                case AsymmetricCipherKeyPair keyPair:
                    return keyPair;
                case RsaPrivateCrtKeyParameters rsa:
                    // An RSA CRT private key holds the modulus and public exponent, which together
                    // form the public key.
                    return new AsymmetricCipherKeyPair(new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent), rsa);
                case ECPrivateKeyParameters ec:
                    // The EC public point is Q = D·G on the key's curve, normalized to affine
                    // coordinates.
                    return new AsymmetricCipherKeyPair(new ECPublicKeyParameters(ec.AlgorithmName, ec.Parameters.G.Multiply(ec.D).Normalize(), ec.Parameters), ec);
                default:
                    // Any other object, such as a certificate or a lone public key in PEM, is
                    // rejected.
                    throw new ArgumentException("Nieobsługiwany format klucza prywatnego.");
            }
        }

        private static string SignatureAlgorithmFor(AsymmetricKeyParameter privateKey)
        {
            // Every key that is not EC gets the RSA algorithm.
            return privateKey is ECPrivateKeyParameters ? "SHA256WITHECDSA" : "SHA256WITHRSA";
        }

        /// <summary>
        /// One writer serves key pairs, public keys, certificates and CSRs. PemWriter chooses the
        /// PEM label from the object's type.
        /// </summary>
        private static string ToPem(object value)
        {
            using (var writer = new StringWriter())
            {
                new PemWriter(writer).WriteObject(value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Supplies the stored password to PemReader when it meets an encrypted key. Each call
        /// returns a new char array.
        /// </summary>
        private class PasswordFinder : IPasswordFinder
        {
            private readonly string password;

            public PasswordFinder(string password)
            {
                this.password = password;
            }

            public char[] GetPassword()
            {
                return password.ToCharArray();
            }
        }
    }
}
