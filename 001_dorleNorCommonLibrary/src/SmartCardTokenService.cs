/*
 * Finds and loads a PKCS#11 driver that has a slot whose token holds certificates, and gives the
 * base token service RSA-specific logging and the CKM_RSA_PKCS signing mechanism. GetPkcs11Library
 * first tries the driver path and slot cached by an earlier success. If that finds no slot, it
 * scans the DLLs for the process bitness under the configured artifacts path, optionally narrowed
 * by providers.xml. It caches the first driver and slot where FindCertificates returns anything.
 * The cached path and slot are shared across calls, and each is guarded by its own lock.
 */
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using dorleNor.Common.Library.Resources;

namespace dorleNor.Common.Library
{
    public class SmartCardTokenService : PKCSTokenService
    {
        /// <summary>
        /// There is one lock per cached value, so path and slot are each read and written
        /// atomically but not as a pair.
        /// </summary>
        private readonly object defaultDriverPathLock = new object();
        private readonly object defaultSlotLock = new object();

        /// <summary>
        /// Nazwa domyślnego sterownika PKCS#11 - załadowanego wcześniej i posiadającego slot, na którym odnaleziono poprawny certyfikat do podpisu kwalifikowanego. 
        /// </summary>
        private string defaultDriverPath;
        /// <summary>
        /// Nazwa domyślnego sterownika PKCS#11 - załadowanego wcześniej i posiadającego slot, na którym odnaleziono poprawny certyfikat do podpisu kwalifikowanego. 
        /// </summary>
        private string DefaultDriverPath { get { lock (defaultDriverPathLock) { return defaultDriverPath; } } set { lock (defaultDriverPathLock) { defaultDriverPath = value; } } }

        /// <summary>
        /// Identyfikator domyślnego slotu - na którym odnaleziono poprawny certyfikat do podpisu kwalifikowanego.
        /// </summary>
        private ulong defaultSlot;
        /// <summary>
        /// Identyfikator domyślnego slotu - na którym odnaleziono poprawny certyfikat do podpisu kwalifikowanego.
        /// </summary>
        private ulong DefaultSlot { get { lock (defaultSlotLock) { return defaultSlot; } } set { lock (defaultSlotLock) { defaultSlot = value; } } }

        /// <summary>
        /// Poszukuje biblioteki PKCS#11 posiadającej slot, na którym odnajdzie się poprawny certyfikat do podpisu kwalifikowanego.
        /// </summary>
        /// <returns>Załadowana biblioteka posiadającą slot, na którym odnaleziono poprawny certyfikat do podpisu kwalifikowanego.</returns>
        protected override IPkcs11Library GetPkcs11Library(Pkcs11InteropFactories factories, Logger logger, out ISlot tokenSlot, string deviceName = null)
        {
            // This test reads the raw field without its lock, while the body below goes through
            // the locked properties. It is only true after an earlier call cached a driver.
            if (!string.IsNullOrEmpty(defaultDriverPath))
            {
                tokenSlot = null;
                IPkcs11Library factoryLibrary = null;

                try
                {
                    logger.WriteInfo("Próba wykorzystania domyślnego sterownika: " + DefaultDriverPath);
                    factoryLibrary = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, DefaultDriverPath, AppType.MultiThreaded);
                    // Only a slot with the cached id that currently has a token present counts.
                    // Otherwise the full scan below runs.
                    tokenSlot = factoryLibrary.GetSlotList(SlotsType.WithTokenPresent).FirstOrDefault(x => x.SlotId == DefaultSlot);

                    if (tokenSlot != null)
                    {
                        logger.WriteInfo("Zakończenie pobierania odpowiedniego sterownika.");
                        return factoryLibrary;
                    }
                }
                finally
                {
                    // The library is disposed only when no slot matched. On success the caller
                    // owns the returned library. Exceptions on this fast path are not caught and
                    // propagate.
                    if (factoryLibrary != null && tokenSlot == null)
                    {
                        factoryLibrary.Dispose();
                    }
                }
            }

            string artifactsPath = SmartCardXadesHelper.ConfigFilePath;

            HardwareProviders providerList = ReadProviderList(artifactsPath, logger);

            // Picks the x64 or x32 folder by process bitness and takes only the .dll files
            // directly inside it. Directory.EnumerateFiles throws if that folder does not exist.
            var driverFiles = Directory.EnumerateFiles(Path.Combine(artifactsPath, Environment.Is64BitProcess ? "x64" : "x32"), "*.dll", SearchOption.TopDirectoryOnly);

            if (providerList != null)
            {
                // Keeps a path only if it ends with some listed provider name, compared
                // case-sensitively. For example, an entry p11.dll keeps both ...\x64\p11.dll and
                // ...\x64\myp11.dll. A null or empty list leaves every DLL in play.
                if (providerList.HardwareProvider.AnyLazy())
                    driverFiles = driverFiles.Where(x => providerList.HardwareProvider.Any(y => x.EndsWith(y)));
            }

            tokenSlot = null;
            IPkcs11Library factoryLibrarySearch = null;
            // The enumerable is lazy, so both this check and the foreach below enumerate the
            // folder.
            if (!driverFiles.AnyLazy())
                throw new SpecialException("Brak odpowiedniego sterownika obsługi lub niepodłączone urządzenie do podpisu kwalifikowanego.");

            foreach (var driverFileName in driverFiles)
            {
                IntPtr? driverLibHandle = null;

                try
                {
                    logger.WriteInfo("Próba wykorzystania sterownika: " + driverFileName);
                    // Sprawdzam czy plik jest sterownikiem
                    driverLibHandle = UnmanagedLibrary.Load(driverFileName);
                    // Only the presence of the C_GetFunctionList export is probed here. A failure
                    // is caught below, and the next file is tried.
                    UnmanagedLibrary.GetFunctionPointer(driverLibHandle.Value, "C_GetFunctionList");

                    // The probe handle is released before the real load and then cleared, so the
                    // finally block does not unload it a second time.
                    UnmanagedLibrary.Unload(driverLibHandle.Value);
                    driverLibHandle = null;

                    factoryLibrarySearch = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, driverFileName, AppType.MultiThreaded, InitType.WithFunctionList);

                    foreach (ISlot slot in factoryLibrarySearch.GetSlotList(SlotsType.WithTokenPresent))
                    {
                        // A read-only session is enough for the certificate search, and using
                        // closes it even when returning from inside.
                        using (ISession session = slot.OpenSession(SessionType.ReadOnly))
                        {
                            if (FindCertificates(session).AnyLazy())
                            {
                                tokenSlot = slot;
                                // Caching the slot id and driver path lets the next call take the
                                // fast path above.
                                DefaultSlot = slot.SlotId;
                                DefaultDriverPath = driverFileName;
                                logger.WriteInfo("Zakończenie pobierania odpowiedniego sterownika.");
                                return factoryLibrarySearch;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Prefers a non-empty inner exception message. Any failure for this file is
                    // only logged, and the loop moves on.
                    string exText = null;
                    if (ex.InnerException != null && string.IsNullOrEmpty(ex.InnerException.Message)==false)
                    {
                        exText = ex.InnerException.Message;
                    }
                    else
                    {
                        exText = ex.Message;
                    }
                    logger.WriteInfo("Plik nie został odczytany jako sterownik: " + exText);
                }
                finally
                {
                    // A library is disposed unless it is the one being returned, which is marked
                    // by tokenSlot having been set.
                    if (factoryLibrarySearch != null && tokenSlot == null)
                    {
                        factoryLibrarySearch.Dispose();
                    }

                    // A probe handle still open here belongs to a file without the export.
                    if (driverLibHandle.HasValue)
                    {
                        UnmanagedLibrary.Unload(driverLibHandle.Value);
                    }
                }
            }

            // Reached when every candidate file failed or had no slot with certificates.
            throw new SpecialException("Brak odpowiedniego sterownika obsługi lub niepodłączone urządzenie do podpisu kwalifikowanego.");            
        }

        protected override void LogCertificate(PKCSCertInfo certInfo, Logger logger)
        {
            // The cast requires the certificate's public key to be an RSACryptoServiceProvider.
            // Only the public parameters are exported and logged as Base64.
            System.Security.Cryptography.RSAParameters rsaParameters = ((System.Security.Cryptography.RSACryptoServiceProvider)certInfo.Certificate.PublicKey.Key).ExportParameters(false);
            logger.WriteInfo("Cert public exponent:" + Convert.ToBase64String(rsaParameters.Exponent));
            logger.WriteInfo("Cert modulus:" + Convert.ToBase64String(rsaParameters.Modulus));
        }

        protected override void LogPrivateKeys(ISession session, IList<IObjectHandle> privateKeys, Logger logger)
        {
            // Logs the public exponent and modulus held on each private key object, in the same
            // Base64 form LogCertificate uses, so key and certificate can be matched in the log.
            List<CKA> attributes = new List<CKA>() { CKA.CKA_PUBLIC_EXPONENT, CKA.CKA_MODULUS };
            foreach (IObjectHandle priv in privateKeys)
            {
                var values = session.GetAttributeValue(priv, attributes);
                // First throws if the token returned no value of that attribute type.
                logger.WriteInfo("Public exponent:" + Convert.ToBase64String(values.First(x => x.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT).GetValueAsByteArray()));
                logger.WriteInfo("Modulus:" + Convert.ToBase64String(values.First(x => x.Type == (ulong)CKA.CKA_MODULUS).GetValueAsByteArray()));
            }
        }

        protected override IMechanism GetSignMechanism(ISession session)
        {
            // CKM_RSA_PKCS is RSA PKCS#1 v1.5 signing with no hashing done by the token.
            return session.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS);
        }

        private HardwareProviders ReadProviderList(string driversPath, Logger logger)
        {
            try
            {
                logger.WriteInfo("Odczyt pliku providers.xml");
                XmlSerializer serializer = new XmlSerializer(typeof(HardwareProviders));
                // The file is expected directly under the artifacts path, named providers.xml.
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(driversPath + "/providers.xml"))
                {
                    return (HardwareProviders)serializer.Deserialize(reader);
                }
            }
            catch
            {
                // osłona uruchomienia bez providers.xml
                logger.WriteInfo("Brak pliku providers.xml");
                // Any read or parse error, not only a missing file, ends here as null.
                // GetPkcs11Library then applies no filter.
                return null;
            }
        }
    }
}
