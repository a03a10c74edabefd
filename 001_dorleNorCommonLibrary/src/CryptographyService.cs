using Org.BouncyCastle.X509;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace dorleNor.Common.Library
{
    public static class CryptographyService
    {
        /// <summary>
        /// Szyfruje podaną treść (dataToEncrypt) podanym kluczem publicznym (publicKey). Używany jest podany algorytm szyfrowania (algorithm).
        /// </summary>
        /// <param name="dataToEncrypt">Tekst do zaszyfrowania, musi być w Base64</param>
        /// <param name="publicKey">Klucz publiczny (certyfikat)</param>
        /// <param name="algorithm">Algorytm szyfrowania, można przekazać nazwę algorytmu (Algorithm), klasę szyfrowania (CryptographyClass), OID</param>
        /// <param name="errorDesc">Komunikat błędu</param>
        /// <param name="encryptedValue">Zaszyfrowany tekst w Base64</param>
        /// <returns>Status szyfrowania</returns>
        public static Boolean Encrypt(String dataToEncrypt, String publicKey, String algorithm, out String errorDesc, out String encryptedValue)
        {
            errorDesc = null;
            encryptedValue = null;

            try
            {
                publicKey = CertificateHelper.RemovePublicKeyHeaders(publicKey);

                X509CertificateParser certParser = (new X509CertificateParser());
                var encryptingKey = certParser.ReadCertificate(Convert.FromBase64String(publicKey))
                    .GetPublicKey();
                var encryptedData = BouncyCastleHelper.EncryptData(Convert.FromBase64String(dataToEncrypt), encryptingKey, algorithm);
                encryptedValue = Convert.ToBase64String(encryptedData);
                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }

        /// <summary>
        /// Podpisuje podaną treść (dataToSign) przez podany klucz prywatny (certBase64) z użyciem podanego hasła (password) i podanego SHA.
        /// </summary>
        /// <param name="dataToSign">Tekst do podpisu, nie musi być w Base64</param>
        /// <param name="certBase64">Certyfikat w Base64</param>
        /// <param name="password">Hasło do klucza szyfrowania</param>
        /// <param name="shaHash">1 - SHA-1; 384 - SHA-384; 512 - SHA-512; 256 - SHA-256; null/0 - SHA-256</param>
        /// <param name="resultInBase64Url">W przypadku true, zwracana jest wartość w Base64Url, inaczej w Base64</param>
        /// <param name="errorDesc">Komunikat błędu</param>
        /// <param name="signature">Podpisany tekst w formacie Base64 lub Base64Url</param>
        /// <returns>Status podpisu</returns>
        public static Boolean SignWithPrivateKey(String dataToSign, String certBase64, String password, Int32 shaHash, Boolean resultInBase64Url, out String errorDesc, out String signature)
        {
            errorDesc = null;
            signature = null;

            try
            {
                var cert = CertificateHelper.ReadCertificate(Convert.FromBase64String(certBase64),
                    password, ref errorDesc, true, true, shaHash);

                (var hashAlgorithm, var hashAlgorithmName) = GetHashAlgorithm(shaHash);

                byte[] hash = hashAlgorithm
                    .ComputeHash(Encoding.UTF8.GetBytes(dataToSign));

                byte[] singedData;
                var pk = cert.GetRSAPrivateKey();
                if (pk != null)
                    singedData = pk.SignHash(hash, hashAlgorithmName, RSASignaturePadding.Pss);
                else
                {
                    var ecdsa = cert.GetECDsaPrivateKey();
                    if (ecdsa != null)
                        singedData = ecdsa.SignHash(hash);
                    else
                        throw new Exception("Nie można wyodrębnić klucza prywatnego");
                }

                signature = resultInBase64Url
                    ? singedData.ToBase64Url()
                    : singedData.ToBase64();

                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }
        private static (HashAlgorithm, HashAlgorithmName) GetHashAlgorithm(int shaHash)
        {
            switch (shaHash)
            {
                case 1:
                    return (SHA1.Create(), HashAlgorithmName.SHA1);

                case 384:
                    return (SHA384.Create(), HashAlgorithmName.SHA384);

                case 512:
                    return (SHA512.Create(), HashAlgorithmName.SHA512);

                case 256:
                default:
                    return (SHA256.Create(), HashAlgorithmName.SHA256);
            }
        }

    }
}
