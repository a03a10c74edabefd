/*
 * Opens password-protected certificate bytes and signs XML by running a Java jar as a child
 * process. CheckCert and GetUserData only read the certificate. The signing methods check their
 * inputs, open the certificate with a validity check, and hand the XML text to
 * CreateJavaProcessAndReadResult. That method writes the XML to a temp file, starts java with
 * Base64-encoded arguments, reads stdout to detect errors, and returns the contents of a second
 * temp file. Every public method reports through a bool and errorDesc: SpecialException messages
 * are copied as they are, and any other exception is copied as its full ToString text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Crypto = Org.BouncyCastle.Crypto;

namespace dorleNor.Common.Library
{
    public class ZUSService
    {
        /// <summary>
        /// Checked in this order in the assembly's directory; the first that exists is used, so the
        /// underscore name is only a fallback.
        /// </summary>
        private static string[] jarNames = new string[]
        {
            "xades.common.dorlenor.jar",
            "_xades.common.dorlenor.jar"
        };
        /// <summary>
        /// Stdout that starts with this marker reports a Java-side failure; the text after it is a
        /// Base64-encoded UTF-8 message.
        /// </summary>
        private const string exceptionMark = "Exception: ";
        private const string namespaceJava = "xades.common.dorlenor";
        /// <summary>
        /// Milliseconds, so 9,000,000 is 150 minutes. It limits WaitForExit and each of the two
        /// stream waits separately, so one call can wait up to three times that.
        /// </summary>
        private const int operationTimeout = 9000000;
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Returns the signed XML the jar writes to the output temp file. It throws
        /// SpecialException for a write failure, a missing jar, a timeout, a Java error or an empty
        /// result. Both temp files are deleted on every exit path: the early catches delete them
        /// before the main try, and its finally deletes them after. An empty xpath becomes an empty
        /// last argument.
        /// </summary>
        private static string CreateJavaProcessAndReadResult(byte[] certFileRaw, string password, string xmlToSign, string xpath = "")
        {
            // Path.GetTempFileName creates both files on disk at once, which is why every exit
            // below deletes them.
            var tempInFileName = Path.GetTempFileName();
            var tempOutFileName = Path.GetTempFileName();

            try
            {
                // UTF8Encoding(false) writes no byte order mark, so the jar reads the XML from its
                // first character.
                File.WriteAllText(tempInFileName, xmlToSign, new UTF8Encoding(false));
                logger.WriteInfo("Utworzono plik z dokumentem do zapisu: " + tempInFileName);
            }
            catch (Exception ex)
            {
                // Both files are removed here, because this exception is thrown before the try that
                // cleans up both.
                Utils.DeleteSafeSilenceFile(tempInFileName);
                Utils.DeleteSafeSilenceFile(tempOutFileName);
                throw new SpecialException(string.Format("Wystąpił błąd podczas zapisu pliku {0} z zadaniem podpisu XML: {1}", tempInFileName, ex.Message));
            }

            string jarFileName = null;
            // The jar is looked up next to the executing assembly, not in the process working
            // directory; the child is later started in this same directory, so the bare jar name
            // passed to -jar resolves.
            var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            logger.WriteInfo("Katalog wykonywania: " + currentDirectory);
            foreach (var jarName in jarNames)
            {
                try
                {
                    if (File.Exists(Path.Combine(currentDirectory, jarName)))
                    {
                        jarFileName = jarName;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Utils.DeleteSafeSilenceFile(tempInFileName);
                    Utils.DeleteSafeSilenceFile(tempOutFileName);
                    throw new SpecialException(string.Format("Wystąpił błąd podczas sprawdzania dostępności pliku {0}: {1}", jarName, ex));
                }
            }
            // No listed jar exists, so the call stops before any process is started.
            if (jarFileName == null)
            {
                Utils.DeleteSafeSilenceFile(tempInFileName);
                Utils.DeleteSafeSilenceFile(tempOutFileName);
                throw new SpecialException("Brakuje pliku uruchomieniowego jar");
            }
            logger.WriteInfo("Znaleziono plik uruchomieniowy jar: " + jarFileName);

            try
            {
                using (var process = new Process())
                {
                    // With UseShellExecute false, "java" must be found through the PATH of the
                    // current process.
                    process.StartInfo.FileName = "java";
                    // Base64 text contains no spaces or quotes, so each quoted value reaches the
                    // jar as a single argument even when a temp path has spaces. The certificate
                    // is encoded directly; the other values go through Utils.ConvertToBase64.
                    process.StartInfo.Arguments =
                        string.Format("-jar {0} \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\"",
                                      jarFileName,
                                      Convert.ToBase64String(certFileRaw),
                                      Utils.ConvertToBase64(password),
                                      Utils.ConvertToBase64(tempInFileName),
                                      Utils.ConvertToBase64(tempOutFileName),
                                      !string.IsNullOrEmpty(xpath) ? Utils.ConvertToBase64(xpath) : "");
                    // Redirecting stdout and stderr requires UseShellExecute to be false.
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.WorkingDirectory = currentDirectory;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;

                    var outputStringBuilder = new StringBuilder();
                    var errorStringBuilder = new StringBuilder();

                    // Each handle is set when its stream ends: asynchronous reads deliver a null
                    // Data line once the stream closes.
                    using (var outputWaitHandle = new AutoResetEvent(false))
                    using (var errorWaitHandle = new AutoResetEvent(false))
                    {
                        process.OutputDataReceived += (sender, e) =>
                        {
                            if (e.Data == null)
                            {
                                outputWaitHandle.Set();
                            }
                            else
                            {
                                outputStringBuilder.AppendLine(e.Data);
                            }
                        };
                        process.ErrorDataReceived += (sender, e) =>
                        {
                            if (e.Data == null)
                            {
                                errorWaitHandle.Set();
                            }
                            else
                            {
                                errorStringBuilder.AppendLine(e.Data);
                            }
                        };


                        logger.WriteInfo("Start procesu java");
                        // Handlers are attached before Start, and the reads begin right after it.
                        // Draining both pipes asynchronously keeps the child from blocking on a
                        // full output buffer.
                        process.Start();

                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                        // WaitForExit with a timeout can return before the asynchronous handlers
                        // finish. The two WaitOne calls wait for the null end-of-stream line, so
                        // both builders are complete before they are read. Short-circuiting means
                        // a timeout in any wait goes to the kill branch.
                        if (process.WaitForExit(operationTimeout) &&
                            outputWaitHandle.WaitOne(operationTimeout) &&
                            errorWaitHandle.WaitOne(operationTimeout))
                        {
                            logger.WriteInfo("Koniec procesu java");
                            // Only stdout decides the outcome; stderr is collected but never
                            // examined.
                            var outputData = outputStringBuilder.ToString();
                            logger.WriteInfo("Strumień wyjściowy procesu java: " +
                                             Environment.NewLine +
                                             outputData);
                            //odczyt wyniku
                            if (outputData.StartsWith(exceptionMark))
                            {
                                var indexOfException = outputData.IndexOf(exceptionMark);
                                if (indexOfException >= 0)
                                {
                                    logger.WriteInfo("Znaleziono wyjątek java do obsługi");
                                    throw new SpecialException(Encoding.UTF8.GetString(Convert.FromBase64String(outputData.Substring(indexOfException + exceptionMark.Length))).Trim());
                                }
                            }
                            else if (!string.IsNullOrEmpty(outputData))
                            {
                                throw new SpecialException(string.Format("Wystąpił błąd: '{0}'.", outputData));
                            }

                            string result = null;
                            try
                            {
                                result = File.ReadAllText(tempOutFileName, Encoding.UTF8);
                                logger.WriteInfo("Odczyt pliku z wynikiem procesu Java: " + tempOutFileName);
                            }
                            catch (Exception ex)
                            {
                                throw new SpecialException(string.Format("Wystąpił błąd podczas odczytu pliku {0} z podpisanym XML: {1}.", tempOutFileName, ex.Message));
                            }
                            // An empty output file is treated as failure even when the process
                            // exited without output.
                            if (string.IsNullOrEmpty(result))
                            {
                                throw new SpecialException(string.Format("Biblioteka podpisu zwróciła pusty plik XML."));
                            }
                            return result;
                        }
                        else
                        {
                            // The child is stopped, so it does not outlive the call and its temp files.
                            if (!process.HasExited)
                            {
                                // The child is stopped so it does not keep running after its temp
                                // files are deleted.
                                process.Kill();
                            }
                            throw new SpecialException("Przekroczony czas operacji (timeout).");
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on success, on any throw and on timeout, after the result string has
                // already been read into memory.
                Utils.DeleteSafeSilenceFile(tempInFileName);
                logger.WriteInfo("Usunięto tymczasowy plik z dokumentem do podpisu: " + tempInFileName);
                Utils.DeleteSafeSilenceFile(tempOutFileName);
                logger.WriteInfo("Usunięto tymczasowy plik z wynikiem procesu java: " + tempOutFileName);
            }
        }

        /// <summary>
        /// Returns the certificate only if it opens and has a private key, and, when checkIsValid
        /// is true, passes Utils.CheckIsValid; otherwise it returns null and sets errorDesc. Any
        /// exception while loading, such as a wrong password or bad bytes, gives one generic
        /// message and drops the exception detail. The read-only methods pass false; the signing
        /// methods use the default true.
        /// </summary>
        private static X509Certificate2 ReadCertificate(byte[] certFileRaw, string password, ref string errorDesc, bool checkIsValid = true)
        {
            try
            {
                var cert = new X509Certificate2(certFileRaw, password);
                // The certificate's ToString text is logged before the private-key check, so it
                // also appears in the log for certificates that are then rejected.
                logger.WriteInfo($"Załadowany certyfikat: {Environment.NewLine}{cert}");
                if (!cert.HasPrivateKey)
                {
                    errorDesc = "Podany certyfikat nie posiada klucza prywatnego.";
                    return null;
                }
                if (checkIsValid && !Utils.CheckIsValid(cert, out errorDesc))
                {
                    return null;
                }
                return cert;
            }
            catch (Exception)
            {
                errorDesc = "Niepoprawne hasło lub plik certyfikatu.";
            }
            return null;
        }

        /// <summary>
        /// Returns true whenever the certificate opens and has a private key, whatever its dates.
        /// The outer catch handles exceptions raised after loading, and errorDesc then holds the
        /// full exception text.
        /// </summary>
        public static bool CheckCert(byte[] certFileRaw, string password, out string thumbprint, out string validFrom, out string validTo, out string errorDesc)
        {
            thumbprint = null;
            validFrom = null;
            validTo = null;
            errorDesc = null;
            try
            {
                var cert = ReadCertificate(certFileRaw, password, ref errorDesc, false);
                if (cert == null)
                {
                    return false;
                }
                // For example, thumbprint "AB12" is returned as "ab12"; an empty thumbprint leaves
                // the out at null.
                if (!string.IsNullOrEmpty(cert.Thumbprint))
                {
                    thumbprint = cert.Thumbprint.ToLower();
                }
                // NotBefore and NotAfter are in local time, so the strings depend on the machine's
                // time zone.
                validFrom = cert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");
                validTo = cert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }
            return false;
        }

        /// <summary>
        /// Returns true once the certificate opens, even when the subject cannot be parsed. If the
        /// regex does not match, the names and PESEL stay null and errorDesc stays null too. Dates
        /// and the serial number are filled first, so they are present even when the subject
        /// parsing fails.
        /// </summary>
        public static bool GetUserData(byte[] certFileRaw, string password, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo, out string errorDesc)
        {
            errorDesc = null;
            serialNumber = null;
            serialNumberSubject = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            gender = ' ';
            validFrom = null;
            validTo = null;

            try
            {
                var cert = ReadCertificate(certFileRaw, password, ref errorDesc, false);
                if (cert == null)
                {
                    return false;
                }
                try
                {
                    validFrom = cert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");
                    validTo = cert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
                    serialNumber = cert.SerialNumber;

                    // The first token after CN= is the first name, and the rest up to the next
                    // comma is the last name; then SERIALNUMBER= must hold a prefix, a dash and 11
                    // digits. For example, "CN=Given Family Name, O=X,
                    // SERIALNUMBER=ABC-12345678901" gives firstName "Given", lastName "Family
                    // Name", serialNumberSubject "ABC-12345678901", group 4 "ABC" and group 5 the
                    // digits.
                    var m = System.Text.RegularExpressions.Regex.Match(cert.Subject, @".*CN\s*=\s*([^\s,=]+)\s+([^,=]+)\,.+SERIALNUMBER=((\w+)-(\d{11}))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        if (m.Groups.Count >= 6)
                        {
                            firstName = m.Groups[1].Value;
                            lastName = m.Groups[2].Value;
                            serialNumberSubject = m.Groups[3].Value;
                            // Only the prefix "pnopl", compared in lowercase, is accepted as a
                            // PESEL. Any other prefix keeps the names and serialNumberSubject but
                            // leaves PESEL null.
                            if (m.Groups[4].Value.ToLower() == "pnopl")
                            {
                                PESEL = m.Groups[5].Value;
                                // If ParsePESEL returns null, dateOfBirth stays null and gender
                                // stays a space, with no errorDesc.
                                var peselParsed = Utils.ParsePESEL(PESEL);
                                if (peselParsed != null)
                                {
                                    dateOfBirth = peselParsed.DateOfBirth.ToString("yyyy-MM-dd");
                                    gender = peselParsed.Gender;
                                }
                            }
                            else
                            {
                                errorDesc = "Certyfikat nie posiada numeru PESEL.";
                            }
                        }
                        else
                        {
                            errorDesc = "Certyfikat nie posiada kompletu danych (imię, nazwisko, numer seryjny).";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading fields is reported in errorDesc, but the method
                    // still returns true below.
                    errorDesc = string.Format("Wystąpił błąd podczas pobierania danych z certyfikatu: {0}", ex.ToString());
                }
                return true;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }
            return false;
        }

        /// <summary>
        /// Opens the certificate with the validity check, signs the whole document through Java,
        /// and can verify the result and reduce it to the Signature element. xmlResult is assigned
        /// before verification, so a false result from verification still leaves the signed XML in
        /// xmlResult.
        /// </summary>
        public static bool SignDoc(string docToSign, byte[] certFileRaw, string password, bool withVerifySign, bool returnOnlyDigitialSign, out string errorDesc, out string xmlResult)
        {
            errorDesc = null;
            xmlResult = null;
            try
            {
                // The loaded certificate is only checked and then discarded; the Java process
                // receives the raw bytes and password again.
                if (ReadCertificate(certFileRaw, password, ref errorDesc) == null)
                {
                    return false;
                }
                xmlResult = CreateJavaProcessAndReadResult(certFileRaw, password, docToSign);

                // PreserveWhitespace keeps the signed text exactly as it is, since reformatting it
                // would change the digests the verifier computes.
                var doc = new XmlDocument() { PreserveWhitespace = true };
                doc.LoadXml(xmlResult);
                if (withVerifySign)
                {
                    if (!Xades.ValidationSign(doc, out errorDesc, addVerifySignByDefault: true))
                    {
                        return false;
                    }
                }
                if (returnOnlyDigitialSign)
                {
                    // The match is on local name only, so a Signature element in any namespace
                    // qualifies. If none is found, the whole signed document is returned.
                    var sigNode = doc.SelectSingleNode("//*[local-name()='Signature']");
                    if (sigNode != null)
                    {
                        xmlResult = sigNode.OuterXml;
                        return true;
                    }
                }
                return true;
            }
            catch (SpecialException spEx)
            {
                errorDesc = spEx.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }
            return false;
        }

        /// <summary>
        /// Checks run in order: source path, empty xpath, xpath syntax, file read, XML parse, node
        /// lookup, certificate. Each failure returns false with its own message, and only then is
        /// Java started.
        /// </summary>
        public static bool SignXML(string pathToSource, string pathToTarget, string xpath, byte[] certFileRaw, string password, out string errorDesc)
        {
            errorDesc = string.Empty;
            if (string.IsNullOrEmpty(pathToSource) || !File.Exists(pathToSource))
            {
                errorDesc = "Nieprawidłowa ścieżka do pliku XML do podpisu.";
                return false;
            }
            if (string.IsNullOrEmpty(xpath))
            {
                errorDesc = "Pusty XPath.";
                return false;
            }
            try
            {
                // Compile checks syntax only; the compiled expression is discarded and xpath is
                // evaluated again below.
                XPathExpression.Compile(xpath);
            }
            catch (XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {
                string xmlFile = null;
                try
                {
                    xmlFile = File.ReadAllText(pathToSource);
                }
                catch (Exception ex)
                {
                    errorDesc = "Nie można odczytać pliku do podpisu: " + ex.ToString();
                    return false;
                }
                // Unlike the signing result in SignDoc, the source is loaded without
                // PreserveWhitespace, so whitespace-only text nodes are dropped before the node is
                // sent to Java.
                var doc = new XmlDocument();
                try
                {
                    doc.LoadXml(xmlFile);
                }
                catch (Exception ex)
                {
                    errorDesc = "Plik do podpisu nie zawiera poprawnej zawartości: " + ex.ToString();
                    return false;
                }
                // No namespace manager is passed, so a prefixed name in xpath throws and ends in
                // the outer catch. Unprefixed names match only elements with no namespace;
                // local-name() tests avoid both limits.
                var xmlNode = doc.SelectSingleNode(xpath);
                if (xmlNode != null)
                {
                    if (ReadCertificate(certFileRaw, password, ref errorDesc) == null)
                    {
                        return false;
                    }

                    // Only the selected node's XML is sent; the xpath argument of the Java call
                    // stays empty.
                    var resultXml = CreateJavaProcessAndReadResult(certFileRaw, password, xmlNode.OuterXml);
                    try
                    {
                        // Written as UTF-8 without a byte order mark, replacing any existing file;
                        // it holds only the signed node.
                        File.WriteAllText(pathToTarget, resultXml);
                    }
                    catch (Exception ex)
                    {
                        errorDesc = "Nie można zapisać pliku z podpisem: " + ex.ToString();
                        return false;
                    }
                    return true;
                }
                else
                {
                    errorDesc = "Zły XPath";
                }
            }
            catch (SpecialException spEx)
            {
                errorDesc = spEx.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }
            return false;
        }

        /// <summary>
        /// Same checks as SignXML, but the XML comes from a string and the signed fragment is
        /// returned instead of written to a file. Verification runs on the fragment as returned by
        /// Java.
        /// </summary>
        public static bool SignDocXPath(string docToSign, string xpath, byte[] certFileRaw, string password, bool withVerifySign, out string errorDesc, out string xmlResult)
        {
            xmlResult = string.Empty;
            errorDesc = string.Empty;
            if (string.IsNullOrEmpty(xpath))
            {
                errorDesc = "Pusty XPath.";
                return false;
            }
            try
            {
                XPathExpression.Compile(xpath);
            }
            catch (XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }
            try
            {
                var doc = new XmlDocument();
                // A parse error here goes to the general catch, so errorDesc gets the full
                // exception text rather than a short message.
                doc.LoadXml(docToSign);
                var xmlNode = doc.SelectSingleNode(xpath);
                if (xmlNode != null)
                {
                    if (ReadCertificate(certFileRaw, password, ref errorDesc) == null)
                    {
                        return false;
                    }
                    var xmlToSign = xmlNode.OuterXml;
                    // xmlResult is assigned before verification, so it keeps the signed fragment
                    // when ValidationSign fails.
                    xmlResult = CreateJavaProcessAndReadResult(certFileRaw, password, xmlToSign);
                    var resultDoc = new XmlDocument() { PreserveWhitespace = true };
                    resultDoc.LoadXml(xmlResult);
                    if (withVerifySign)
                    {
                        if (!Xades.ValidationSign(resultDoc, out errorDesc, addVerifySignByDefault: true))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    errorDesc = "Zły XPath.";
                }
            }
            catch (SpecialException spEx)
            {
                errorDesc = spEx.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }
            return false;
        }
    }
}
