/*
 * Abstract base for reading certificates from a PKCS#11 token and signing with the matching
 * private key. A subclass supplies the loaded library, the token slot, the signing mechanism and
 * the logging of certificates and keys. LoadPkcs11Library must run first, because it sets the
 * library and slot fields that both GetCertificates and SignData use. GetCertificates opens a
 * read-only session without logging in and filters the public X.509 certificates. SignData logs in
 * with the PIN and finds the private key whose CKA_ID equals the chosen certificate's. It then
 * signs the data and logs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace dorleNor.Common.Library
{
    public abstract class PKCSTokenService : IDisposable
    {
        /// <summary>
        /// Handed to the subclass so it can build the library and its objects.
        /// </summary>
        private readonly Pkcs11InteropFactories factories = new Pkcs11InteropFactories();
        /// <summary>
        /// Both this field and slot stay null until LoadPkcs11Library has run.
        /// </summary>
        private IPkcs11Library pkcs11Library;
        private ISlot slot;
        private readonly bool disposed;
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        #region Abstract methods
        /// <summary>
        /// Implementations must return the loaded library and set tokenSlot to the slot whose
        /// sessions this class opens.
        /// </summary>
        protected abstract IPkcs11Library GetPkcs11Library(Pkcs11InteropFactories factories, Logger logger, out ISlot tokenSlot);
        protected abstract void LogCertificate(PKCSCertInfo certInfo, Logger logger);
        protected abstract void LogPrivateKeys(ISession session, IList<IObjectHandle> privateKeys, Logger logger);
        protected abstract IMechanism GetSignMechanism(ISession session);
        #endregion

        public void LoadPkcs11Library()
        {
            logger.WriteInfo("Rozpoczęcie pobierania odpowiedniego sterownika");
            pkcs11Library = GetPkcs11Library(factories, logger, out slot);
        }

        /// <summary>
        /// Pobieranie listy certyfikatów qualified
        /// </summary>
        public List<PKCSCertInfo> GetCertificates(ref string errorDesc)
        {
            logger.WriteInfo("Rozpoczęcie procesu pobierania certyfikatu.");

            List<PKCSCertInfo> certList = new List<PKCSCertInfo>();

            // No login is needed here because only certificates with CKA_PRIVATE false are
            // searched for.
            using (ISession session = slot.OpenSession(SessionType.ReadOnly))
            {
                foreach (PKCSCertInfo certInfo in GetCertificatesInfo(session))
                {
                    if (certInfo == null)
                        continue;

                    // The Base64 dump and the subclass logging run only when logging is enabled.
                    if (logger.Enable)
                    {
                        logger.WriteInfo("Certyfikat: " + Environment.NewLine + Convert.ToBase64String(certInfo.CkaValue));
                        LogCertificate(certInfo, logger);
                    }

                    // Only certificates whose KeyUsage includes NonRepudiation are kept.
                    if (!IsCertificateForSigning(certInfo.Certificate))
                        continue;

                    DateTime now = DateTime.Now;

                    // Strict bounds exclude a certificate at the exact NotBefore or NotAfter
                    // instant; both sides are local time.
                    if (now <= certInfo.Certificate.NotBefore || now >= certInfo.Certificate.NotAfter)
                        continue;

                    logger.WriteInfo("Znaleziono aktualny certyfikat.");
                    certList.Add(certInfo);
                }
            }

            // When nothing qualifies, the method returns null, not an empty list, and sets
            // errorDesc, so callers must check for null.
            if (Utils.AnyLazy(certList))
            {
                logger.WriteInfo("Zakończenie procesu pobierania certyfikatów.");
                return certList;
            }

            logger.WriteInfo("Zakończenie procesu pobierania certyfikatu. Brak certyfikatów");
            errorDesc = "Brak ważnych certyfikatów.";
            return null;
        }

        private IList<IObjectHandle> GetPrivateKeys(ISession session, PKCSCertInfo certInfo)
        {
            logger.WriteInfo("Pobieranie kluczy prywatnych.");

            // The CKA_ID filter pairs the key with its certificate, following the usual PKCS#11
            // convention of shared IDs.
            var keysAttributes = new List<IObjectAttribute>
            {
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE, true),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, certInfo.CkaId)
            };

            IList<IObjectHandle> keys = session.FindAllObjects(keysAttributes);
            logger.WriteInfo(string.Format("Zakończenie pobierania kluczy prywatnych. Liczba kluczy prywatnych: {0}.", keys.Count));

            if (logger.Enable)
            {
                LogPrivateKeys(session, keys, logger);
            }

            return keys;
        }

        private IObjectHandle GetPrivateKey(ISession session, PKCSCertInfo certInfo)
        {
            // If several keys share the ID, the first one found is used.
            IObjectHandle privateKey = GetPrivateKeys(session, certInfo).FirstOrDefault();
            if (privateKey != null)
            {
                logger.WriteInfo("Znaleziono prawidłowy klucz prywatny.");
                return privateKey;
            }
            logger.WriteInfo("Brak prawidłowego klucza prywatnego.");
            throw new Exception("Brak prawidłowego klucza prywatnego.");
        }

        public byte[] SignData(byte[] data, PKCSCertInfo certInfo, string tokenPin)
        {
            logger.WriteInfo("Rozpoczęcie procesu wyliczania podpisu.");
            using (ISession session = slot.OpenSession(SessionType.ReadOnly))
            {
                // A failed login throws and leaves the method; the using block still closes the
                // session.
                session.Login(CKU.CKU_USER, tokenPin);
                IObjectHandle privateKey = GetPrivateKey(session, certInfo);
                logger.WriteInfo("Realizacja podpisu.");
                using (IMechanism mechanism = GetSignMechanism(session))
                {
                    logger.WriteInfo($"Pobrano mechanizm podpisu: {mechanism.Type}");
                    byte[] result = session.Sign(mechanism, privateKey, data);
                    logger.WriteInfo("Zakończenie procesu wyliczania podpisu.");
                    // A logout failure is only logged, so a signature already computed is still
                    // returned; if Sign throws, no logout is attempted.
                    try
                    {
                        session.Logout();
                        logger.WriteInfo("Wylogowanie");
                    }
                    catch (Exception ex)
                    {
                        logger.WriteInfo($"Wyjątek podczas wylogowania: {ex}");
                    }
                    return result;
                }
            }
        }

        protected List<IObjectHandle> FindCertificates(ISession session)
        {
            // Restricting to public X.509 objects matches the session that has not logged in.
            var certificatesAttributes = new List<IObjectAttribute>
            {
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE, false),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509)
            };

            return session.FindAllObjects(certificatesAttributes);
        }
        private IEnumerable<PKCSCertInfo> GetCertificatesInfo(ISession session)
        {
            List<IObjectHandle> certificatesHandle = FindCertificates(session);

            // The iterator is lazy, so attributes are read while GetCertificates enumerates it,
            // inside that method's open session.
            foreach (IObjectHandle certHandle in certificatesHandle)
            {
                // The list order fixes the indexes below: 0 is CKA_ID and 1 is CKA_VALUE.
                List<IObjectAttribute> attributes = session.GetAttributeValue(certHandle, new List<CKA> { CKA.CKA_ID, CKA.CKA_VALUE });
                yield return new PKCSCertInfo(attributes[0].GetValueAsByteArray(), attributes[1].GetValueAsByteArray());
            }
        }

        private bool IsCertificateForSigning(X509Certificate2 certificate)
        {
            // The method returns true at the first KeyUsage extension with NonRepudiation; a
            // certificate without that extension gives false.
            foreach (X509Extension extension in certificate.Extensions)
            {
                X509KeyUsageExtension keyUsage = extension as X509KeyUsageExtension;
                if (keyUsage != null && keyUsage.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation))
                {
                    return true;
                }
            }
            return false;
        }

        public void Dispose()
        {
            // The library is released only if LoadPkcs11Library has loaded it.
            if (pkcs11Library != null && !disposed)
                pkcs11Library.Dispose();
        }

    }
}
