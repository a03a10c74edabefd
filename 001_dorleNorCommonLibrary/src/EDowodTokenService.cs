/*
 * Loads a PKCS#11 smart-card driver from a configured path and picks the slot holding an e-ID card
 * for the signing base class. The slot is chosen in one of two ways: first by a reader name the
 * caller supplies, then as a fallback by the card's token label. The driver object and slot go
 * back to the base class, which owns them from then on. The class also fixes the signing mechanism
 * as ECDSA and logs elliptic-curve public points from the certificates and keys.
 */
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    public class EDowodTokenService : PKCSTokenService
    {
        /// <summary>
        /// Slots are recognised by this substring of the token label, compared case-insensitively.
        /// </summary>
        private const string TOKEN_NAME = "(Authorization)";

        protected string DriverPath { get; }

        public EDowodTokenService(string driverPath)
        {
            DriverPath = driverPath;
        }

        protected override IPkcs11Library GetPkcs11Library(Pkcs11InteropFactories factories, Logger logger, out ISlot tokenSlot, string deviceName = null)
        {
            logger.WriteInfo("Rozpoczęcie pobierania sterownika");
            IPkcs11Library pkcs11Library = null;
            tokenSlot = null;
            string slotReadInfo = null;

            if (!string.IsNullOrEmpty(DriverPath))
            {
                try
                {
                    logger.WriteInfo("Próba wykorzystania sterownika: " + DriverPath);
                    // The driver is first loaded raw, then checked for the standard PKCS#11 entry
                    // point C_GetFunctionList, then unloaded. If the file cannot be loaded or
                    // lacks that export, the exception is caught below and logged, rather than
                    // being raised from inside Pkcs11Interop's own load.
                    var ptrUnmanagedLib = UnmanagedLibrary.Load(DriverPath);
                    try
                    {
                        UnmanagedLibrary.GetFunctionPointer(ptrUnmanagedLib, "C_GetFunctionList");
                    }
                    finally
                    {
                        UnmanagedLibrary.Unload(ptrUnmanagedLib);
                    }
                    pkcs11Library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, DriverPath, AppType.MultiThreaded);

                    // The device name only states a preference: if no reader by that name yields a
                    // slot, the label-based search below still runs.
                    if (Utils.HasValue(deviceName, true))
                    {
                        tokenSlot = GetDeviceSlotByDeliveredName(pkcs11Library, deviceName, logger, out slotReadInfo);
                    }

                    if (tokenSlot == null)
                    {
                        var slots = pkcs11Library.GetSlotList(SlotsType.WithTokenPresent);
                        // SingleOrDefault throws if two slots carry the label. A failing
                        // GetTokenInfo also throws. Either exception ends in the catch block and
                        // then the generic exception.
                        tokenSlot = slots.SingleOrDefault(t => t.GetTokenInfo().Label.Contains(TOKEN_NAME, StringComparison.InvariantCultureIgnoreCase));
                    }

                    if (tokenSlot != null)
                    {
                        logger.WriteInfo("Zakończenie pobierania odpowiedniego sterownika.");
                        return pkcs11Library;
                    }
                }
                catch (Exception ex)
                {
                    // The inner exception's message is preferred because it usually carries the
                    // native driver error.
                    string msg;
                    if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                        msg = ex.InnerException.Message;
                    else
                        msg = ex.Message;
                    logger.WriteInfo("Plik nie został odczytany jako sterownik: " + msg);
                }
                finally
                {
                    // The library is disposed whenever no slot was found, including after an
                    // exception. On success the caller becomes the owner of pkcs11Library.
                    if (pkcs11Library != null && tokenSlot == null)
                    {
                        pkcs11Library.Dispose();
                    }
                }
                // A specific message from the name-based lookup wins over the generic one. For
                // example, a matching reader with no card in it yields "Brak e-dowodu na/w
                // czytniku."
                throw new SpecialException(slotReadInfo ?? "Brak odpowiedniego sterownika obsługi lub niepodłączone urządzenie do podpisu dowodem osobistym.");
            }
            else
            {
                throw new SpecialException("Brak ścieżki do sterowanika podpisu dowodem osobistym.");
            }
        }


        protected override IMechanism GetSignMechanism(ISession session)
        {
            // CKM_ECDSA does no hashing of its own, so the data passed to SignData must already be
            // the digest.
            return session.Factories.MechanismFactory.Create(CKM.CKM_ECDSA);
        }

        protected override void LogCertificate(PKCSCertInfo certInfo, Logger logger)
        {
            var ecdsa = certInfo.Certificate.GetECDsaPublicKey();
            var ecPara = ecdsa.ExportParameters(false);
            // Joining a byte array with an empty separator writes each byte as a decimal number
            // with nothing between them. For example, bytes {1, 23} log as "123".
            logger.WriteInfo("Cert Q parameter X:" + string.Join("", ecPara.Q.X));
            logger.WriteInfo("Cert Q parameter Y:" + string.Join("", ecPara.Q.Y));
        }

        protected override void LogPrivateKeys(ISession session, IList<IObjectHandle> privateKeys, Logger logger)
        {
            var attributes = new List<CKA> { CKA.CKA_EC_POINT };
            foreach (var prKey in privateKeys)
            {
                // Reads CKA_EC_POINT for each key so it can be compared in the log with the
                // certificate's Q coordinates.
                var parameters = session.GetAttributeValue(prKey, attributes).First(y => y.Type == (ulong)CKA.CKA_EC_POINT).GetValueAsByteArray();
                logger.WriteInfo("Cert Q parameters:" + string.Join("", parameters));
            }
        }

        private static ISlot GetDeviceSlotByDeliveredName(IPkcs11Library pkcs11Library, string deviceName, Logger logger, out string errorMessage)
        {
            errorMessage = null;
            // Spaces are removed from both the requested name and each slot description before
            // matching. For example, "Reader 1" then matches the description "Reader1 0".
            deviceName = deviceName.Replace(" ", "");
            // The query is lazy, so each enumeration below calls GetSlotList and GetSlotInfo
            // again. Slots without a card are included so that a missing card can be told apart
            // from a missing reader.
            var readers = pkcs11Library.GetSlotList(SlotsType.WithOrWithoutTokenPresent)
                .Select(s =>
                {
                    var slotInfo = s.GetSlotInfo();
                    return (s, slotInfo.SlotDescription.Replace(" ", ""), slotInfo.SlotFlags.TokenPresent);
                });

            logger.WriteInfo("Lista znalezionych urządzeń: " + string.Join(", ", readers.Select(s => s.Item2)));

            var matchingReaders = readers.Where(s => s.Item2.Contains(deviceName, StringComparison.InvariantCultureIgnoreCase));

            if (matchingReaders.Any())
            {
                var readersWithToken = matchingReaders.Where(s => s.Item3);

                if (readersWithToken.Any())
                {
                    foreach (var readerWithToken in readersWithToken)
                    {
                        try
                        {
                            // A reader whose token info cannot be read is skipped silently, and
                            // the next reader with a card is tried.
                            if (readerWithToken.Item1.GetTokenInfo().Label.Contains(TOKEN_NAME, StringComparison.InvariantCultureIgnoreCase))
                            {
                                logger.WriteInfo("Znaleziono czytnik e-dowodów o nazwie: " + readerWithToken.Item2);
                                return readerWithToken.Item1;
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Reached when readers with a card were found but none carries the expected
                    // label or could be read.
                    errorMessage = "Nie wprowadzono kodu CAN przy pomocy programu e-dowód Monitor.";
                }
                else
                {
                    errorMessage = "Brak e-dowodu na/w czytniku.";
                }
            }
            else
            {
                // errorMessage stays null here, so the caller falls back to its generic message
                // unless the label search succeeds.
                logger.WriteInfo("Brak czytnika e-dowodów o wskazanej nazwie: " + deviceName);
            }

            return null;
        }
    }
}
