/*
 * Provides the shared PKCS#11 signing flow: listing the card's valid signing certificates, then
 * signing data with the private key that belongs to one of them. LoadPkcs11Library must run first.
 * It stores the driver and slot that a subclass picks, and GetCertificates and SignData both use
 * that slot. Each of those two calls opens its own short-lived read-only session. Signing requires
 * a PIN login, while listing certificates does not. Subclasses supply the driver lookup, the sign
 * mechanism and the key-specific logging. Dispose releases the driver.
 */
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    public abstract class PKCSTokenService : IDisposable
    {
        private readonly Pkcs11InteropFactories factories = new Pkcs11InteropFactories();
        /// <summary>
        /// The logger is static, so every instance shares it.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Both fields are set together by LoadPkcs11Library. Before that call, slot is null and
        /// opening a session fails.
        /// </summary>
        private IPkcs11Library pkcs11Library;
        private ISlot slot;
        private readonly bool disposed;

        protected PKCSTokenService()
        {
        }

        protected abstract IPkcs11Library GetPkcs11Library(Pkcs11InteropFactories factories, Logger logger, out ISlot tokenSlot, string deviceName = null);

        protected abstract void LogCertificate(PKCSCertInfo certInfo, Logger logger);

        protected abstract void LogPrivateKeys(ISession session, IList<IObjectHandle> privateKeys, Logger logger);

        protected abstract IMechanism GetSignMechanism(ISession session);

        public void LoadPkcs11Library(string deviceName = null)
        {
            logger.WriteInfo("Rozpoczęcie pobierania odpowiedniego sterownika");
            // If GetPkcs11Library throws, the assignment does not happen and both fields keep
            // their earlier values.
            pkcs11Library = GetPkcs11Library(factories, logger, out slot, deviceName);
        }

        /// <summary>
        /// Pobieranie listy certyfikatów qualified
        /// </summary>
        public List<PKCSCertInfo> GetCertificates(ref string errorDesc)
        {
            logger.WriteInfo("Rozpoczęcie procesu pobierania certyfikatu.");
            var result = new List<PKCSCertInfo>();
            using (ISession session = slot.OpenSession(SessionType.ReadOnly))
            {
                // The certificate list is produced lazily, so attributes are read during the
                // foreach below. This has to happen while the session is still open.
                var certsInfo = GetCertificatesInfo(session);

                foreach (var certInfo in certsInfo)
                {
                    if (certInfo != null)
                    {
                        if (logger.Enable)
                        {
                            logger.WriteInfo("Certyfikat: " + Environment.NewLine + Convert.ToBase64String(certInfo.CkaValue));
                            LogCertificate(certInfo, logger);
                        }

                        // Only certificates whose key usage includes non-repudiation are kept.
                        // Among those, only ones valid at this moment pass, and both bounds are
                        // exclusive. For example, a certificate whose NotAfter equals now is
                        // rejected.
                        if (IsCertificateForSigning(certInfo.Certificate))
                        {
                            var now = DateTime.Now;
                            if (certInfo.Certificate.NotBefore < now && now < certInfo.Certificate.NotAfter)
                            {
                                logger.WriteInfo("Znaleziono aktualny certyfikat.");
                                result.Add(certInfo);
                            }
                        }
                    }
                }
            }

            if (Utils.AnyLazy(result))
            {
                logger.WriteInfo("Zakończenie procesu pobierania certyfikatów.");
                return result;
            }

            logger.WriteInfo("Zakończenie procesu pobierania certyfikatu. Brak certyfikatów");
            // errorDesc is set only in this case, and the method returns null instead of an empty
            // list.
            errorDesc = "Brak ważnych certyfikatów.";
            return null;
        }

        private IList<IObjectHandle> GetPrivateKeys(ISession session, PKCSCertInfo certInfo)
        {
            logger.WriteInfo("Pobieranie kluczy prywatnych.");

            // The key is linked to its certificate by a shared CKA_ID. Private objects only become
            // visible after the login done in SignData.
            var objectAttributes = new List<IObjectAttribute>
            {
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE, true),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, certInfo.CkaId)
            };

            var privateKeys = session.FindAllObjects(objectAttributes);
            logger.WriteInfo($"Zakończenie pobierania kluczy prywatnych. Liczba kluczy prywatnych: {privateKeys.Count}.");

            if (logger.Enable)
            {
                LogPrivateKeys(session, privateKeys, logger);
            }

            return privateKeys;
        }

        private IObjectHandle GetPrivateKey(ISession session, PKCSCertInfo certInfo)
        {
            // If several keys share the ID, the first one found is used.
            IObjectHandle privateKey = GetPrivateKeys(session, certInfo).FirstOrDefault();

            if (privateKey == null)
            {
                logger.WriteInfo("Brak prawidłowego klucza prywatnego.");
                throw new Exception("Brak prawidłowego klucza prywatnego.");
            }

            logger.WriteInfo("Znaleziono prawidłowy klucz prywatny.");

            return privateKey;
        }

        public byte[] SignData(byte[] data, PKCSCertInfo certInfo, string tokenPin)
        {
            logger.WriteInfo("Rozpoczęcie procesu wyliczania podpisu.");
            byte[] signature;
            using (ISession session = slot.OpenSession(SessionType.ReadOnly))
            {
                // A wrong PIN makes Login throw. The using block still closes the session.
                session.Login(CKU.CKU_USER, tokenPin);

                var privateKey = GetPrivateKey(session, certInfo);
                logger.WriteInfo("Realizacja podpisu.");
                using (IMechanism mechanism = GetSignMechanism(session))
                {
                    logger.WriteInfo($"Pobrano mechanizm podpisu: {mechanism.Type}");
                    signature = session.Sign(mechanism, privateKey, data);
                    logger.WriteInfo("Zakończenie procesu wyliczania podpisu.");
                    // A logout failure is only logged, so a signature already computed is still
                    // returned.
                    try
                    {
                        session.Logout();
                        logger.WriteInfo("Wylogowanie");
                    }
                    catch (Exception ex)
                    {
                        logger.WriteInfo($"Wyjątek podczas wylogowania: {ex}");
                    }
                }
            }
            return signature;
        }

        protected List<IObjectHandle> FindCertificates(ISession session)
        {
            // Certificates marked non-private are readable without a login, which is why
            // GetCertificates needs no PIN.
            var objectAttributes = new List<IObjectAttribute>
            {
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE, false),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509)
            };

            return session.FindAllObjects(objectAttributes);
        }

        private IEnumerable<PKCSCertInfo> GetCertificatesInfo(ISession session)
        {
            var objects = FindCertificates(session);

            foreach (var obj in objects)
            {
                var valuesToRead = new List<CKA> { CKA.CKA_ID, CKA.CKA_VALUE };
                var values = session.GetAttributeValue(obj, valuesToRead);
                // Values come back in the order requested, so index 0 holds the ID and index 1
                // holds the DER-encoded certificate.
                yield return new PKCSCertInfo(values[0].GetValueAsByteArray(), values[1].GetValueAsByteArray());
            }
        }

        private bool IsCertificateForSigning(X509Certificate2 certificate)
        {
            // Returns true on the first key-usage extension that has the non-repudiation flag.
            // Certificates without any key-usage extension are rejected.
            var extensionEnum = certificate.Extensions.GetEnumerator();

            while (extensionEnum.MoveNext())
            {
                var keyUsage = extensionEnum.Current as X509KeyUsageExtension;
                if (keyUsage != null && keyUsage.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the library is released; disposed is never set, so a second Dispose call disposes
        /// it again.
        /// </summary>
        public void Dispose()
        {
            // Releases the driver if it was loaded, after which the stored slot can no longer be
            // used.
            if (pkcs11Library != null && !disposed)
            {
                pkcs11Library.Dispose();
            }
        }
    }
}
