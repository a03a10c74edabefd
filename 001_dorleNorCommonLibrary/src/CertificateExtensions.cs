/*
 * Extension methods on X509Certificate2. One copies an RSA private key into a new in-memory
 * provider. The other reads the first OCSP and CRL addresses from the certificate's extensions
 * through BouncyCastleHelper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
	public static class CertificateExtensions
	{
		/// <summary>
		/// Wyciąga klucz prywatny z certyfikatu
		/// </summary>
		/// <param name="cert">Certyfikat</param>
		public static RSACryptoServiceProvider GetPrivateKey(this X509Certificate2 cert)
		{
			// Exporting with true copies the private parameters, so the key must be exportable;
			// the returned provider does not depend on the certificate's own key container.
			RSACryptoServiceProvider privateKey = cert.PrivateKey as RSACryptoServiceProvider;
			RSACryptoServiceProvider newRSA = new RSACryptoServiceProvider();
			newRSA.ImportParameters(privateKey.ExportParameters(true));
			return newRSA;
		}

		/// <summary>
		/// Wyciąga adresy serwisów OCSP oraz CRL dla certyfikatu
		/// </summary>
		/// <param name="certificate">Certyfikat</param>
		/// <param name="ocspAddress">Adres OCSP</param>
		/// <param name="crlAddress">Adres CRL</param>
		public static void GetOCSPAndCRL(this X509Certificate2 certificate, ref string ocspAddress, ref string crlAddress)
		{
			// Addresses passed in non-empty are kept: each one is filled only while still empty,
			// and only the first URL from the matching extension is taken.
			X509ExtensionEnumerator enumerator = certificate.Extensions.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if (enumerator.Current != null)
				{
					// The extension with this OID goes to the OCSP URL parser and the one checked
					// below to the CRL parser; extensions with any other OID are ignored.
					if (enumerator.Current.Oid.Value == BouncyCastleHelper.AIA_OID && string.IsNullOrEmpty(ocspAddress))
					{
						List<string> accessLocations = BouncyCastleHelper.GetOCSPUrl(enumerator.Current.RawData);
						if (accessLocations.AnyLazy())
						{
							ocspAddress = accessLocations.First();
						}
					}
					else if (enumerator.Current.Oid.Value == BouncyCastleHelper.CRL_OID && string.IsNullOrEmpty(crlAddress))
					{
						List<string> crl = BouncyCastleHelper.GetCrlUrl(enumerator.Current.RawData);
						if (crl.AnyLazy())
						{
							crlAddress = crl.First();
						}
					}
				}
			}
		}
	}
}
