using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace dorleNor.Common.Library
{
  /// <summary>
  ///   Klasa obsługuje szyfrowanie/odszyfrowywanie danych.
  /// </summary>
  public static class CryptographyService
  {
    /// <summary>
    ///   Szyfrowanie klucza symetrycznego.
    /// </summary>
    /// <param name="dataToEncrypt">Klucz symetryczny do zaszyfrowania.</param>
    /// <param name="publicKey">Klucz publiczny.</param>
    /// <param name="algorithm">Algorytm.</param>
    /// <param name="errorDesc">Opis błędu.</param>
    /// <param name="encryptedValue">Szyfrowany klucz symetryczny.</param>
    /// <returns>True jeżeli udało się zaszyfrować klucz symetryczny.</returns>
    public static bool Encrypt(string dataToEncrypt, string publicKey,
      string algorithm, out string errorDesc, out string encryptedValue)
    {
      // Both outputs start as null so a failure leaves no partial value; every exception is caught
      // and reported through errorDesc with a false return.
      errorDesc = null;
      encryptedValue = null;
      try
      {
        // publicKey must be a Base64 DER certificate once its headers are removed, not a bare key.
        // The key is taken from the parsed certificate.
        publicKey =
          CertificateHelper.RemovePublicKeyHeaders(publicKey);
        var cert = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(Convert.FromBase64String(publicKey));
        var publicKeyParameters = cert.GetPublicKey();

        // dataToEncrypt must be Base64; the decoded bytes are what gets encrypted.
        var encrypted = BouncyCastleHelper.EncryptData(Convert.FromBase64String(dataToEncrypt), publicKeyParameters, algorithm);
        encryptedValue = Convert.ToBase64String(encrypted);
        return true;
      }
      catch (Exception ex)
      {
        errorDesc = ex.ToString();
      }

      return false;
    }

    /// <summary>
    ///   Podpisanie podanych danych kluczem prywatnym wczytanym z pliku certyfikatu.
    /// </summary>
    /// <param name="dataToSign">Dane, które mają zostać podpisane.</param>
    /// <param name="certBase64">Plik certyfikatu zakodowany w Base64.</param>
    /// <param name="password">Hasło do certyfikatu.</param>
    /// <param name="shaHash">Funkcja hashująca.</param>
    /// <param name="resultInBase64Url">Czy wynik zakodowany w Base64Url.</param>
    /// <param name="errorDesc">Ewentualny opis błędu.</param>
    /// <param name="signature">Zakodowany podpis.</param>
    /// <returns>True jeżeli udało się podpisać dane podanym kluczem prywatnym.</returns>
    public static bool SignWithPrivateKey(string dataToSign, string certBase64, string password, int shaHash,
      bool resultInBase64Url,
      out string errorDesc, out string signature)
    {
      errorDesc = null;
      signature = null;
      try
      {
        // Wczytanie certyfikatu PKCS12
        var cert = CertificateHelper.ReadCertificate(Convert.FromBase64String(certBase64), password, ref errorDesc, true, true, shaHash);

        (var hashAlgorithm, var name) = GetHashAlgorithm(shaHash);
        // The data is hashed once here as UTF-8. Both key types then sign this digest rather than
        // the raw text.
        var hash = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(dataToSign));
        byte[] signature_array;
        var privateKey = cert.GetRSAPrivateKey();
        if (privateKey != null)
        {
          // RSA keys always use PSS padding. The hash name must match the algorithm that produced
          // the digest above.
          signature_array = privateKey.SignHash(hash, name, RSASignaturePadding.Pss);
        }
        else
        {
          // This branch is used only when the certificate has no RSA private key. If neither key
          // type is present, the method returns false.
          var ecPrivateKey = cert.GetECDsaPrivateKey();
          if (ecPrivateKey != null)
            signature_array = ecPrivateKey.SignHash(hash);
          else
            throw new Exception("Nie można wyodrębnić klucza prywatnego");
        }

        // Chooses between Base64Url and standard Base64 output text for the same signature bytes.
        signature = resultInBase64Url ? signature_array.ToBase64Url() : signature_array.ToBase64();
        return true;
      }
      catch (Exception ex)
      {
        errorDesc = ex.ToString();
      }

      return false;
    }

    /// <summary>
    /// Maps a numeric shaHash to a hasher and its matching name. Any value other than 1, 384 or 512
    /// falls back to SHA-256. For example, 0 or 224 give SHA-256.
    /// </summary>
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
