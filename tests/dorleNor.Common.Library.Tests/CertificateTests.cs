/*
 * Tests the key, CSR, certificate and P12 generators and the encryption, signing and token
 * exports. Each output is checked independently with BouncyCastle and X509Certificate2. TlsPair
 * and P12 are shared helpers: other test classes build their TLS certificates and P12 files
 * through them, so a failure in these generators also shows up there.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using dorleNor.Common.Library.Exports;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    public class CertificateTests
    {
        /// <summary>
        /// Returns PEM text for a self-signed pair with a 2048-bit key, and asserts with the error
        /// description when generation fails.
        /// </summary>
        internal static (string privateKey, string certificate) TlsPair(string subject)
        {
            Assert.True(ExportCertificate.GenerateTLSKeyPair(2048, 30, subject, out string errorDesc, out string privateKey, out string certificate), errorDesc);
            return (privateKey, certificate);
        }

        /// <summary>
        /// The pair as a Base64 P12 (the certificate is its own chain).
        /// </summary>
        internal static string P12((string privateKey, string certificate) pair, string password)
        {
            // The certificate is passed both as the certificate and as its chain, since it is
            // self-signed.
            Assert.True(ExportCertificate.GenerateP12(pair.privateKey, password, pair.certificate, "test", pair.certificate, "", out string errorDesc, out string p12), errorDesc);
            return p12;
        }

        private static AsymmetricCipherKeyPair ReadKey(string pem)
        {
            // The cast only succeeds for an unencrypted private key PEM; PemReader gives other
            // objects for other PEM types, and the cast then throws.
            return (AsymmetricCipherKeyPair)new PemReader(new StringReader(pem)).ReadObject();
        }

        [Fact]
        public void GeneratePrivateKey_GenerateCSR_GivesVerifiableRequest()
        {
            Assert.True(ExportCertificate.GeneratePrivateKey(2048, out string errorDesc, out string privateKey));
            Assert.True(ExportCertificate.GenerateCSR(privateKey, "O=Firma,CN=Jan Kowalski", out errorDesc, out string csr), errorDesc);

            var request = (Pkcs10CertificationRequest)new PemReader(new StringReader(csr)).ReadObject();
            Assert.True(request.Verify());
            // The subject must come back in the same order as the input, organisation first.
            Assert.Equal("O=Firma,CN=Jan Kowalski", request.GetCertificationRequestInfo().Subject.ToString());
            // The request must carry the public half of the key it was generated from.
            Assert.Equal(ReadKey(privateKey).Public, request.GetPublicKey());

            // An empty private key must fail and come with an error description.
            Assert.False(ExportCertificate.GenerateCSR("", "CN=x", out errorDesc, out csr));
            Assert.NotNull(errorDesc);
        }

        [Fact]
        public void GenerateTLSKeyPair_PassesCheckPostgreSQLKeys_AndGetPublicKeyData()
        {
            var (privateKey, certificate) = TlsPair("CN=localhost,O=dorleNor");

            // The certificate is passed as its own CA, which works because it is self-signed.
            Assert.True(ExportCertificate.CheckPostgreSQLKeys(certificate, privateKey, certificate, true, true,
                out string thumbprint, out _, out string subject, out _, out _, out string validTo, out string errorDesc), errorDesc);
            var x509 = new X509Certificate2(Encoding.ASCII.GetBytes(certificate));
            Assert.Equal(x509.Thumbprint, thumbprint);
            // NotAfter is in local time, so validTo must be the local expiry formatted as
            // "yyyy-MM-dd HH:mm:ss".
            Assert.Equal(x509.NotAfter.ToString("yyyy-MM-dd HH:mm:ss"), validTo);

            Assert.True(ExportCertificate.GetPublicKeyData(certificate, out thumbprint, out _, out subject, out string issuer, out _, out _, out errorDesc));
            Assert.Equal(x509.Thumbprint, thumbprint);
            // Subject equal to issuer confirms that the generated certificate is self-signed.
            Assert.Equal(subject, issuer);
        }

        [Fact]
        public void CheckPostgreSQLKeys_ForeignKeyOrCA_Fails()
        {
            var a = TlsPair("CN=a");
            var b = TlsPair("CN=b");

            // Only the key is foreign in this call; the CA is the certificate itself. This
            // isolates the key-mismatch message.
            Assert.False(ExportCertificate.CheckPostgreSQLKeys(a.certificate, b.privateKey, a.certificate, false, false,
                out _, out _, out _, out _, out _, out _, out string errorDesc));
            Assert.Equal("Klucz prywatny nie odpowiada certyfikatowi.", errorDesc);

            // Here the key matches but the CA is unrelated, which gives the issuer message.
            Assert.False(ExportCertificate.CheckPostgreSQLKeys(a.certificate, a.privateKey, b.certificate, false, false,
                out _, out _, out _, out _, out _, out _, out errorDesc));
            Assert.Equal("Certyfikat nie został wystawiony przez wskazane CA.", errorDesc);
        }

        [Fact]
        public void GenerateP12_OpensWithPassword_AndRejectsForeignKey()
        {
            var a = TlsPair("CN=a");
            Assert.True(ExportCertificate.GenerateP12(a.privateKey, "haslo", a.certificate, "nazwa", a.certificate, "", out string errorDesc, out string p12), errorDesc);

            var certificate = new X509Certificate2(Convert.FromBase64String(p12), "haslo");
            Assert.True(certificate.HasPrivateKey);
            Assert.Equal("CN=a", certificate.Subject);

            var b = TlsPair("CN=b");
            // A P12 is refused when the private key does not belong to the certificate.
            Assert.False(ExportCertificate.GenerateP12(b.privateKey, "haslo", a.certificate, "nazwa", a.certificate, "", out errorDesc, out p12));
            Assert.Equal("Klucz prywatny nie odpowiada certyfikatowi.", errorDesc);
        }

        [Fact]
        public void GenerateCertificateP12_DecryptsPrivateKeyWithItsPassword()
        {
            var a = TlsPair("CN=a");
            var writer = new StringWriter();
            // Writes the key as a PEM encrypted with AES-256-CBC under "klucz";
            // GenerateCertificateP12 must decrypt it with that password before it builds the P12.
            new PemWriter(writer).WriteObject(new MiscPemGenerator(ReadKey(a.privateKey).Private, "AES-256-CBC", "klucz".ToCharArray(), new SecureRandom()));
            string encryptedKey = writer.ToString();

            Assert.True(ExportCertificate.GenerateCertificateP12(encryptedKey, "klucz", "haslo", a.certificate, "n", a.certificate, null, out string errorDesc, out string p12), errorDesc);
            Assert.True(new X509Certificate2(Convert.FromBase64String(p12), "haslo").HasPrivateKey);

            // A wrong key password must fail and leave p12 null.
            Assert.False(ExportCertificate.GenerateCertificateP12(encryptedKey, "zle", "haslo", a.certificate, "n", a.certificate, null, out errorDesc, out p12));
            Assert.Null(p12);
        }

        [Theory]
        [InlineData("RSAES-PKCS1-V1_5")]
        [InlineData("RSA-OAEP-256")]
        public void Encrypt_DecryptsWithPrivateKey(string algorithm)
        {
            var a = TlsPair("CN=a");
            byte[] data = Encoding.UTF8.GetBytes("klucz symetryczny");

            // The data is passed as Base64.
            Assert.True(ExportCryptography.Encrypt(Convert.ToBase64String(data), a.certificate, algorithm, out string errorDesc, out string encrypted), errorDesc);

            // The expected padding is built independently: OAEP with SHA-256 for the OAEP name,
            // otherwise PKCS#1 v1.5. Decrypting with the private key must give back the original
            // bytes.
            IAsymmetricBlockCipher cipher = algorithm == "RSA-OAEP-256"
                ? (IAsymmetricBlockCipher)new OaepEncoding(new RsaEngine(), new Sha256Digest())
                : new Pkcs1Encoding(new RsaEngine());
            cipher.Init(false, ReadKey(a.privateKey).Private);
            byte[] encryptedBytes = Convert.FromBase64String(encrypted);
            Assert.Equal(data, cipher.ProcessBlock(encryptedBytes, 0, encryptedBytes.Length));
        }

        [Fact]
        public void Encrypt_UnknownAlgorithm_Fails()
        {
            var a = TlsPair("CN=a");
            Assert.False(ExportCryptography.Encrypt("AAEC", a.certificate, "RSA-XYZ", out string errorDesc, out string encrypted));
            // An algorithm name that is not supported fails with this message.
            Assert.Contains("Brak obsługi dla wskazanego algorytmu szyfrowania.", errorDesc);
        }

        [Fact]
        public void SignWithPrivateKey_WrongPassword_Fails()
        {
            var a = TlsPair("CN=a");
            string p12 = P12(a, "haslo");

            // Opening the P12 with a wrong password must fail, give an error description and leave
            // signature null.
            Assert.False(ExportCryptography.SignWithPrivateKey("dane", p12, "zle", 256, false, out string errorDesc, out string signature));
            Assert.NotNull(errorDesc);
            Assert.Null(signature);
        }

        [Fact]
        public void EncryptToken_EncryptsTokenWithTimestampMillis()
        {
            Assert.True(ExportCertificate.GeneratePrivateKey(2048, out string errorDesc, out string privateKey));
            var keyPair = ReadKey(privateKey);
            var writer = new StringWriter();
            // EncryptToken takes the public key as PEM.
            new PemWriter(writer).WriteObject(keyPair.Public);

            Assert.True(ExportKsef.EncryptToken("TOKEN-1", "1970-01-01T00:00:01.500Z", writer.ToString(), out errorDesc, out string encrypted), errorDesc);
            var cipher = new Pkcs1Encoding(new RsaEngine());
            cipher.Init(false, keyPair.Private);
            byte[] encryptedBytes = Convert.FromBase64String(encrypted);
            // The plaintext is the token, "|", and the timestamp as milliseconds since the Unix
            // epoch: 1970-01-01T00:00:01.500Z gives 1 × 1000 + 500 = 1500. It is encrypted with
            // PKCS#1 v1.5 padding.
            Assert.Equal("TOKEN-1|1500", Encoding.ASCII.GetString(cipher.ProcessBlock(encryptedBytes, 0, encryptedBytes.Length)));

            // A date without a time part is refused.
            Assert.False(ExportKsef.EncryptToken("TOKEN-1", "2024-01-01", writer.ToString(), out errorDesc, out encrypted));
            Assert.NotNull(errorDesc);
        }
    }
}
