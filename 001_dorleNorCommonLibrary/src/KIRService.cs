using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Serwis obsługujący KIR przez procesy graficzne
    /// </summary>
    public static class KIRService
    {
        #region Constants

        /// <summary>
        /// Shared logger; it is created once from the global configuration when the class is first
        /// used.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// SŁowniki klas w bibliotece Java do obsługi poszczególnych funkcjonalności
        /// </summary>
        private static readonly Dictionary<DigitalSignMethodTypes, string> javaClassDict = new Dictionary<DigitalSignMethodTypes, string>()
        {
            { DigitalSignMethodTypes.TaskList, "TaskList" },
            { DigitalSignMethodTypes.GetCerts, "Cert" }
        };

        /// <summary>
        /// Znak wyszukujący wyjątek przeniesiony na Java poprzez probnienie ciągu zakodowanego w Base64
        /// </summary>
        private static readonly string exceptionMark = "KirCommonException: ";

        /// <summary>
        /// Przestrzeń nazw w bibliotece KIR Podpis Lite (Java)
        /// </summary>
        private static readonly string namespaceJava = "kir.common.dorlenor";
        /// <summary>
        /// Nazwa biblioteki w bibliotece KIR Podpis Lite (Java)
        /// </summary>
        private static readonly string jarName = "kir.common.dorlenor.jar";
        /// <summary>
        /// Nazwa pliku ustawień z danymi dla bibliotek KIR
        /// </summary>
        private static readonly string fileNameWithXmlSettings = "settings.xml";
        /// <summary>
        /// Relatywny katalog dla bibliotek KIR Podpis Lite (Java)
        /// </summary>
        private static readonly string folderNameToKirLibs = "kir.common.dorlenor_lib";
        /// <summary>
        /// Czas wykonywania operacji. Nie może być 0, bo wtedy traktuje jako przekroczenia
        /// </summary>
        private static readonly int operationTimeout = 9000000;
        #endregion

        #region Properties

        /// <summary>
        /// Pobranie pliku ustawień
        /// </summary>
        private static string GetXMLSettingFile
        {
            // Builds the path on every read and logs it each time. The path is <folder of this
            // assembly>\kir.common.dorlenor_lib\settings.xml. Whether the file exists is not
            // checked here.
            get
            {

                string pathResult =
                    Path.Combine(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        Path.Combine(folderNameToKirLibs, fileNameWithXmlSettings)
                    );

                logger.WriteInfo("Pobranie ścieżki do pliku konfiguracyjnego: " + pathResult);
                return pathResult;
            }
        }

        #endregion

        #region Externals

        internal delegate Boolean typicalUseWithConvertDataDelegate(string docToSign, bool onlyQualified,
            bool withVerifySign, bool returnOnlyDigitialSign, Boolean showGui, Boolean showCerts, String pin,
            out string errorDesc, out string xmlResult);

        /// <summary>
        /// Execute java jar library to make signing or crpyting...
        /// </summary>
        /// <param name="digitalSignMethodType">Kind of execution on java library</param>
        /// <param name="xmlSettingsPath">Setting about webserver...</param>
        /// <param name="xmlTaskList">Task list in XML format. Sign params etc...</param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private static String CreateJavaProcessAndReadResult(DigitalSignMethodTypes digitalSignMethodType, String xmlSettingsPath, String xmlTaskList, String arg)
        {
            // Runs one Java operation. The task XML goes into a temporary file, the Java class
            // writes its answer into a second temporary file, and that file's UTF-8 text is
            // returned. Both files are deleted in every outcome. A timeout, an exception reported
            // by Java, an unreadable result or an empty result each raise SpecialException. The
            // returned text is never null or empty.
            String strResult = null;
            // Both temp files are created empty up front. The result file therefore exists even
            // when Java writes nothing, and an empty answer then shows up as an empty string.
            String pathTempFileXml = System.IO.Path.GetTempFileName();
            String pathTempFileXmlResult = System.IO.Path.GetTempFileName();
            try
            {
                File.WriteAllText(pathTempFileXml, xmlTaskList, Encoding.UTF8);
                logger.WriteInfo("Utworzono plik zadaniem: " + pathTempFileXml);
            }
            catch (Exception e)
            {
                Utils.DeleteSafeSilenceFile(pathTempFileXml);
                Utils.DeleteSafeSilenceFile(pathTempFileXmlResult);
                throw new SpecialException($"Wystąpił błąd podczas zapisu pliku {pathTempFileXml} z zadaniem podpisu XML: {e.Message}");
            }

            // Both the jar on the classpath and the relative jar name depend on this folder being
            // the working directory.
            var directory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            logger.WriteInfo("Katalog wykonywania: " + directory);
            try
            {
                using (Process process = new Process())
                {
                    // Uruchomienie java
                    process.StartInfo.FileName = "java";
                    // The three file paths are passed in Base64. A path with spaces or quotes then
                    // still forms a single quoted argument. The Java side has to decode them. arg
                    // is appended raw and holds space-separated flags plus an optional Base64 PIN.
                    process.StartInfo.Arguments =
                        $"-cp {jarName} " +
                        $"{namespaceJava}." +
                        $"{javaClassDict[digitalSignMethodType]} " +
                        $"\"{Utils.ConvertToBase64(xmlSettingsPath)}\" " +
                        $"\"{Utils.ConvertToBase64(pathTempFileXml)}\" " +
                        $"\"{Utils.ConvertToBase64(pathTempFileXmlResult)}\" " +
                        arg;

                    // Output redirection only works with UseShellExecute off. The setting is
                    // repeated further down with the same value.
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.WorkingDirectory = directory;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;

                    StringBuilder outputStringBuilder = new StringBuilder();
                    StringBuilder errorStringBuilder = new StringBuilder();

                    // A null Data in the async read events marks the end of that stream. The
                    // handles let the code wait until all output lines have been appended, not
                    // just until the process exits.
                    using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                    using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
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
                        // BeginOutputReadLine and BeginErrorReadLine are only valid after Start
                        // and after redirection is set. They must run before waiting, otherwise a
                        // full pipe could block the child.
                        process.Start();
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                        // All three conditions must hold. The process has to end, and both streams
                        // have to be drained, each within operationTimeout. Any one of them timing
                        // out is reported as a timeout.
                        if (process.WaitForExit(operationTimeout) &&
                            outputWaitHandle.WaitOne(operationTimeout) &&
                            errorWaitHandle.WaitOne(operationTimeout))
                        {
                            logger.WriteInfo("Koniec procesu java");
                            // Only stdout is inspected for errors. stderr is collected but not
                            // logged or checked.
                            string outputText = outputStringBuilder.ToString();
                            logger.WriteInfo("Strumień wyjściowy procesu java: " + Environment.NewLine + outputText);
                            // This check runs before the result file is read. A failure reported
                            // by Java then surfaces with its own message rather than as an empty
                            // or unreadable result.
                            CheckErrorAndThrowException(outputText);
                            try
                            {
                                strResult = System.IO.File.ReadAllText(pathTempFileXmlResult, Encoding.UTF8);
                                logger.WriteInfo("Odczyt pliku z wynikiem procesu Java: " + pathTempFileXmlResult);
                            }
                            catch (Exception e)
                            {
                                throw new SpecialException(
                                    $"Wystąpił błąd podczas odczytu pliku {pathTempFileXmlResult} z podpisanym XML: {e.Message}.");
                            }
                            if (string.IsNullOrEmpty(strResult))
                            {
                                throw new SpecialException($"Biblioteka podpisu zwróciła pusty plik XML.");
                            }
                        }
                        else
                        {
                            // The child is stopped, so it does not outlive the call and its temp files.
                            if (!process.HasExited)
                            {
                                process.Kill();
                            }
                            throw new SpecialException($"Przekroczony czas operacji (timeout).");
                        }
                    }
                }
                return strResult;
            }
            catch
            {
                throw;
            }
            finally
            {
                Utils.DeleteSafeSilenceFile(pathTempFileXml);
                logger.WriteInfo("Usunięto tymczasowy plik zadaniem: " + pathTempFileXml);
                Utils.DeleteSafeSilenceFile(pathTempFileXmlResult);
                logger.WriteInfo("Usunięto tymczasowy plik z wynikiem procesu java: " + pathTempFileXmlResult);
            }
        }

        /// <summary>
        /// Sprawdzenie z możliwego ciągu wyniku stdout problemu w programie Java
        /// oraz ewentualne odwórcenie wyjątku (podbicie wyjątku Java na C#)
        /// </summary>
        /// <param name="result"></param>
        private static void CheckErrorAndThrowException(String result)
        {
            if (!String.IsNullOrEmpty(result))
            {
                // Driver load failure. The message depends on whether "Win32" appears anywhere in
                // the output. This check takes precedence over the Base64 marker.
                if (result.Contains("IOException") && result.Contains("CCP11s.dll"))
                {
                    throw new SpecialException(result.Contains("Win32")
                        ? "Biblioteka sterownika do podpisu jest w innej architekturze (32/64bit) niż oprogramowanie Java."
                        : "Brak sterownika do podpisu lub jest on w innej w architekturze (32/64bit) niż oprogramowanie Java.");
                }

                // Only the first occurrence of the marker counts. The rest of the output must be
                // valid Base64, apart from whitespace such as the trailing newline, or
                // FormatException is thrown instead of SpecialException.
                int index = result.IndexOf(exceptionMark);
                if (index >= 0)
                {
                    logger.WriteInfo("Znaleziono wyjątek java do obsługi");

                    throw new SpecialException(Encoding.UTF8
                        .GetString(System.Convert.FromBase64String(result.Substring(index + exceptionMark.Length))).Trim());
                }
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Weryfikacja samego podpisu
        /// </summary>
        /// <param name="onlyDigitalSignature">Podpis do weryfikacji</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <returns>If signature is valid return true, else false</returns>
        private static bool VerifySignature(byte[] onlyDigitalSignature, out string errorDesc)
        {
            logger.WriteInfo("Weryfikacja podpisu");
            errorDesc = null;

            MakeTaskListType makeTaskList = new MakeTaskListType();
            MakeVerifyingTaskType verifyingTask = new MakeVerifyingTaskType();
            makeTaskList.MakeVerifyingTask = new MakeVerifyingTaskType[] { verifyingTask };
            verifyingTask.MakeVerifyingTaskProperties = new MakeVerifyingTaskPropertiesType();
            // Fixes the preferred formats for verification: PKCS7 and XAdES-BES, with an empty
            // time source element.
            verifyingTask.MakeVerifyingTaskProperties.PreferredPKCS7Format = MakeVerifyingTaskPropertiesTypePreferredPKCS7Format.PKCS7;
            verifyingTask.MakeVerifyingTaskProperties.PreferredXAdESFormat = MakeVerifyingTaskPropertiesTypePreferredXAdESFormat.XAdESBES;
            verifyingTask.MakeVerifyingTaskProperties.PreferredTimeSource = new PreferredTimeSourceType();
            DataObjectType signatureContainer = new DataObjectType();
            verifyingTask.SignatureContainer = new DataObjectType[] { signatureContainer };
            signatureContainer.Item = onlyDigitalSignature;

            // Only the root element's OuterXml is sent, so the XML declaration produced by
            // serialization is dropped.
            string xmlTask = Utils.ToXmlDocument(makeTaskList, false).DocumentElement.OuterXml;

            try
            {
                // The arguments format to "True False False": makeTaskListFirst on, no GUI, no
                // certificate window, and no PIN.
                string strResult = CreateJavaProcessAndReadResult(DigitalSignMethodTypes.TaskList, GetXMLSettingFile,
                    xmlTask, String.Format("{0} {1} {2}", true, false, false));
                TaskListType taskListResult = Utils.Deserialize<TaskListType>(strResult);
                logger.WriteInfo("Zdeserializowano wynik weryfikacji: " + strResult);

                // Reads only the first signature of the first item of the response. Other
                // signatures in the response are ignored.
                SignatureType signature = (taskListResult.Items[0] as VerifyingTaskType).VerifyingTaskItem[0].Signature[0];
                logger.WriteInfo($"Kod wyniku weryfikacji: {signature.VerificationResult.Result.code}");

                switch (signature.VerificationResult.Result.code)
                {
                    case 0:
                        return true;
                    case 1:
                        errorDesc = "Podpis jest niepoprawny.";
                        break;
                    case 2:
                        errorDesc = "Nie udało się zweryfikować podpisu ze względu na uwarunkowania zewnętrzne.";
                        break;
                    default:
                        errorDesc = "Wystąpił błąd w czasie weryfikacji podpisu.";
                        break;
                }
            }
            catch (SpecialException exc)
            {
                errorDesc = exc.Message;
            }

            return false;
        }

        /// <summary>
        /// Weryfikacja podpisu z wyniku TaskList
        /// </summary>
        /// <param name="signTaskListResult">Wynik podpisu</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <returns>If signature is valid return true, else false</returns>
        private static bool VerifySignature(TaskListType signTaskListResult, out string errorDesc)
        {
            return VerifySignature(KirHelper.GetSignedDoc(signTaskListResult), out errorDesc);
        }

        /// <summary>
        /// Obsługa wyniku po podpisie: sprawdzenie podpisu, weryfikacja i kwalifikowalność
        /// </summary>
        /// <param name="result">Wynik podpisu (TaskList), ewentualnie zamieniany na sam podpis</param>
        /// <param name="onlyQualified">Wymagaj kwalifikowanego certyfikatu</param>
        /// <param name="returnOnlyDigitialSign">Jeśli true to nie zwraca TaskList, tylko sam podpisany dokument</param>
        /// <param name="withVerifySign">Określa się wykonywanać weryfikacji podpisu</param>
        /// <param name="signTaskListResult">Zdeserializowany wynik podpisu</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <returns>If signed successfully return true, else false</returns>
        private static bool AfterSign(ref String result, bool onlyQualified, bool returnOnlyDigitialSign, bool withVerifySign,
                                      TaskListType signTaskListResult, out String errorDesc)
        {
            errorDesc = null;

            // Surrounding whitespace is trimmed before deserializing. The result of the trim is
            // not written back to result.
            signTaskListResult = Utils.Deserialize<TaskListType>(result.Trim());
            logger.WriteInfo("Zdeserializowano wynik w metodzie AfterSign");

            if (signTaskListResult != null)
            {
                if (KirHelper.VeryfiIfDocIsSigned(signTaskListResult))
                {
                    logger.WriteInfo("Dokument jest podpisany");

                    if (!withVerifySign || VerifySignature(signTaskListResult, out errorDesc))
                    {
                        if (!onlyQualified || KirHelper.CheckIfSignIsQualified(signTaskListResult))
                        {
                            logger.WriteInfo("Dokument jest podpisany podpisem kwalifikowanym");

                            // Replaces result with the signed document decoded as UTF-8. Without
                            // this flag the caller gets the whole TaskList XML.
                            if (returnOnlyDigitialSign)
                            {
                                result = Encoding.UTF8.GetString(KirHelper.GetSignedDoc(signTaskListResult));
                            }
                            return true;
                        }

                        errorDesc = "Podpis nie jest kwalifikowany";
                    }
                }
                else
                {
                    errorDesc = KirHelper.GetError(signTaskListResult);
                }
            }
            else
            {
                errorDesc = "Podpis nie jest właściwy.";
            }

            return false;
        }

        /// <summary>
        /// Bezpośrednie użycie JAR dla operacji
        /// </summary>
        /// <param name="xmlMakeToTaskListOrTaskList">Dokument do podpisu: MakeToTaskListenemt, TaskList</param>
        /// <param name="onlyQualified">Wymagaj kwalifikowanego certyfikatu</param>
        /// <param name="returnOnlyDigitialSign">Jeśli true to nie zwraca TaskList, tylko sam plik XML z tagiem Signature</param>
        /// <param name="withVerifySign">Określa się wykonywanać weryfikacji podpisu</param>
        /// <param name="showGui">Pokazuj okno graficzne po wybór karty etc...</param>
        /// <param name="showCerts">Pokazuj okno z certyfikatami w oknie wyboru czegoś</param>
        /// <param name="pin">Pin karty kryptogarzicznej</param>
        /// <param name="makeTaskListFirst"></param>
        /// <param name="errorDesc">Description of error if exists</param>
        /// <param name="xmlResult">Sign file content</param>
        /// <param name="isPdf"></param>
        /// <returns>If signed successfully return true, else false</returns>
        private static bool DirectToJarApi(String xmlMakeToTaskListOrTaskList,
                                          bool onlyQualified, bool returnOnlyDigitialSign, bool withVerifySign,
                                          Boolean showGui, Boolean showCerts, String pin, Boolean makeTaskListFirst,
                                          out String errorDesc, out String xmlResult, bool isPdf = false)
        {
            errorDesc = null;
            xmlResult = null;

            try
            {
                // Arguments: makeTaskListFirst, showGui, showCerts, and the PIN in Base64. The
                // booleans render as "True" and "False". Trim drops the trailing space when no PIN
                // is given, e.g. "False True False".
                xmlResult = CreateJavaProcessAndReadResult(DigitalSignMethodTypes.TaskList, GetXMLSettingFile,
                    xmlMakeToTaskListOrTaskList,
                    String.Format("{0} {1} {2} {3}", makeTaskListFirst, showGui, showCerts,
                        (!String.IsNullOrEmpty(pin) ? Utils.ConvertToBase64(pin) : String.Empty)).Trim());
                TaskListType signTaskListResult = null;

                // For a PDF the result stays the TaskList XML. The signed content is binary and is
                // not decoded as UTF-8 text.
                return AfterSign(ref xmlResult, onlyQualified, returnOnlyDigitialSign && !isPdf, withVerifySign, signTaskListResult,
                    out errorDesc);
            }
            catch (SpecialException exc)
            {
                errorDesc = exc.Message;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }

            return false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Jeśli dokument nie jest MakeTaskList, to dokument jedynie jest podpisany
        /// oraz ewentualnie weryfikowany bez zwracania dokumentu podpisanego.
        /// UWAGA! Na razie dostępne tylko asynchronicznie
        /// </summary>
        /// <param name="docToSign">Dokument do podpisu</param>
        /// <param name="onlyQualified">Wymagaj kwalifikowanego certyfikatu</param>
        /// <param name="withVerifySign">Określa się wykonywanać weryfikacji podpisu</param>
        /// <param name="returnOnlyDigitialSign">Jeśli true to nie zwraca TaskList, tylko sam plik XML z tagiem Signature</param>
        /// <param name="showGui">Pokazuj okno graficzne po wybór karty etc...</param>
        /// <param name="showCerts">Pokazuj okno z certyfikatami w oknie wyboru czegoś</param>
        /// <param name="pin">Pin karty kryptogarzicznej</param>
        /// <param name="errorDesc">Description of error if exists</param>
        /// <param name="xmlResult">Sign file content</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static bool MakeTaskList(String docToSign, bool onlyQualified, bool withVerifySign, bool returnOnlyDigitialSign, Boolean showGui, Boolean showCerts, String pin, out String errorDesc, out String xmlResult)
        {
            return DirectToJarApi(docToSign,
                onlyQualified, returnOnlyDigitialSign, withVerifySign,
                showGui, showCerts, pin,
                true,
                out errorDesc, out xmlResult);
        }

        /// <summary>
        /// Określenie się aby wykonać podpisu z zadaniem w postaci TaskList
        /// </summary>
        /// <param name="docToSign">Dokument do podpisu w formacie XML zawierający TaskList</param>
        /// <param name="onlyQualified">Wymagaj kwalifikowanego certyfikatu</param>
        /// <param name="withVerifySign">Określa się wykonywanać weryfikacji podpisu</param>
        /// <param name="returnOnlyDigitialSign">Jeśli true to nie zwraca TaskList, tylko sam plik XML z tagiem Signature</param>
        /// <param name="showGui">Pokazuj okno graficzne po wybór karty etc...</param>
        /// <param name="showCerts">Pokazuj okno z certyfikatami w oknie wyboru czegoś</param>
        /// <param name="pin">Pin karty kryptogarzicznej</param>
        /// <param name="errorDesc">Description of error if exists</param>
        /// <param name="xmlResult">Sign file content</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static bool TaskList(String docToSign, bool onlyQualified, bool withVerifySign, bool returnOnlyDigitialSign, Boolean showGui, Boolean showCerts, String pin, out String errorDesc, out String xmlResult)
        {
            return DirectToJarApi(docToSign,
                        onlyQualified, returnOnlyDigitialSign, withVerifySign,
                        showGui, showCerts, pin,
                        false,
                        out errorDesc, out xmlResult);
        }

        /// <summary>
        /// Weryfikacja, informacja o podpisie
        /// </summary>
        /// <param name="xmlToCheck">Plik w XML</param>
        /// <param name="onlyQualified">Wymagaj kwalifikowanego certyfikatu</param>
        /// <param name="xmlWithOnlyDigitalSign">Prześlij samo Signature</param>
        /// <param name="errorDesc">Informacja o problemie</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static bool Verify(String xmlToCheck, bool onlyQualified, Boolean xmlWithOnlyDigitalSign, out String errorDesc)
        {
            errorDesc = null;

            try
            {
                if (!xmlWithOnlyDigitalSign)
                {
                    TaskListType signTaskListResult = null;

                    // The extracted document written back through ref only changes the local copy,
                    // so only the boolean outcome is kept.
                    return AfterSign(ref xmlToCheck, onlyQualified, true, true, signTaskListResult, out errorDesc);
                }
                else
                {
                    return VerifySignature(Encoding.UTF8.GetBytes(xmlToCheck), out errorDesc);
                }
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }

            return false;
        }

        /// <summary>
        /// Podpis wybranego tagu w dokumencie
        /// </summary>
        /// <param name="docToSign">Plik</param>
        /// <param name="xpath">gdzie podpisać</param>
        /// <param name="onlyQualified">Wymagaj kwalifikowanego certyfikatu</param>
        /// <param name="withVerifySign">Informacja o weryfikacji podpisu</param>
        /// <param name="showGui">Pokazuj okno graficzne po wybór karty etc...</param>
        /// <param name="showCerts">Pokazuj okno z certyfikatami w oknie wyboru czegoś</param>
        /// <param name="pin">Pin karty kryptogarzicznej</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <param name="xmlResult">Podpisany plik XML</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static bool SignDocXPath(String docToSign, String xpath, bool onlyQualified, bool withVerifySign, Boolean showGui, Boolean showCerts, String pin, out String errorDesc, out String xmlResult)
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
                System.Xml.XPath.XPathExpression.Compile(xpath);
            }
            catch (System.Xml.XPath.XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(docToSign);
                XmlNode node = doc.SelectSingleNode(xpath);
                if (node != null)
                {
                    // XDocument.Parse(...).ToString() re-indents the fragment. The content that gets
                    // signed is that formatted text, not the original bytes.
                    XmlNode element = KirHelper.CommonSignTaskList("EPO-XAdES-BES", true, true,
                        System.Xml.Linq.XDocument.Parse(node.OuterXml).ToString(), null);

                    return DirectToJarApi(
                           Utils.ToXmlDocumentString(element, true),
                           onlyQualified, true, withVerifySign,
                           showGui, showCerts, pin,
                           false,
                           out errorDesc, out xmlResult);
                }
                else
                {
                    errorDesc = "Niepoprawny XPath.";
                    return false;
                }
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }

            return false;
        }

        /// <summary>
        /// Podpisywanie prostego XML-a
        /// </summary>
        /// <param name="docToSign">Plik w XML</param>
        /// <param name="onlyQualified">Wymagaj kwalifikowanego certyfikatu</param>
        /// <param name="withVerifySign">Informacja o weryfikacji podpisu</param>
        /// <param name="returnOnlyDigitialSign">Prześlij samo Signature</param>
        /// <param name="showGui">Pokazuj okno graficzne po wybór karty etc...</param>
        /// <param name="showCerts">Pokazuj okno z certyfikatami w oknie wyboru czegoś</param>
        /// <param name="pin">Pin karty kryptogarzicznej</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <param name="xmlResult">Podpisany plik XML</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static bool SignDoc(String docToSign, bool onlyQualified, bool withVerifySign, bool returnOnlyDigitialSign, Boolean showGui, Boolean showCerts, String pin, out String errorDesc, out String xmlResult)
        {
            xmlResult = string.Empty;

            try
            {
                bool result = DirectToJarApi(
                       Utils.ToXmlDocumentString(
                           KirHelper.CommonSignTaskList("EPO-XAdES-BES", true, true, docToSign)
                       ),
                       // The signed document is always taken; the Signature alone is cut from it below.
                       onlyQualified, true, withVerifySign,
                       showGui, showCerts, pin,
                       false,
                       out errorDesc, out xmlResult);

                if (result)
                {
                    if (returnOnlyDigitialSign)
                    {
                        XmlDocument document = new XmlDocument();
                        document.LoadXml(xmlResult);
                        XmlNode node = document.SelectSingleNode("//*[local-name()='Signature']");
                        if (node != null)
                        {
                            xmlResult = node.OuterXml;
                        }
                    }
                }
                else
                {
                    // On failure an empty string is returned rather than the raw Java answer.
                    xmlResult = string.Empty;
                }
                return result;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }
            return false;
        }


        /// <summary>
        /// Podpisanie oświadczenia wraz z informacją o osobie
        /// </summary>
        /// <param name="docToSign">dokument to podpisania</param>
        /// <param name="onlyQualified">Akceptacja certyfikatu kwalifikowanego</param>
        /// <param name="withVerifySign">Czy weryfikować podpis</param>
        /// <param name="showGui">Czy wyświetlić okna graficzne</param>
        /// <param name="showCerts">Czy wyświetlić dodatkowo okna wyboru certyfikatów</param>
        /// <param name="pin">PIN do karty kryptograficznej</param>
        /// <param name="serialNumber">Numer seryjny certyfikatu</param>
        /// <param name="firstName">Dane osoby - imię</param>
        /// <param name="lastName">Dane osoby - nazwisko</param>
        /// <param name="PESEL">Dane osoby - PESEL</param>
        /// <param name="dateOfBirth">Dane osoby - urodzony</param>
        /// <param name="gender">Dane osoby - płeć</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static bool GetUserData(String docToSign, bool onlyQualified, bool withVerifySign, Boolean showGui, Boolean showCerts, String pin,
            out string serialNumber, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out Char gender, out string errorDesc)
        {
            errorDesc = null;
            serialNumber = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            gender = ' ';

            try
            {
                String docToSignStatement = KirHelper.CreateStatementToSign(docToSign);

                // Calls the Java process directly instead of DirectToJarApi, with
                // makeTaskListFirst off and the same argument layout.
                String strResult = CreateJavaProcessAndReadResult(DigitalSignMethodTypes.TaskList, GetXMLSettingFile,
                        docToSignStatement,
                        String.Format("{0} {1} {2} {3}", false, showGui, showCerts, (!String.IsNullOrEmpty(pin) ? Utils.ConvertToBase64(pin) : String.Empty)).Trim());
                TaskListType signTaskListResult = null;

                // returnOnlyDigitialSign is false so strResult stays the full TaskList, which is
                // what GetSignedDocUserData reads.
                if (AfterSign(ref strResult, onlyQualified, false, withVerifySign, signTaskListResult, out errorDesc))
                {
                    return KirHelper.GetSignedDocUserData(strResult, ref serialNumber, ref firstName, ref lastName, ref PESEL, ref dateOfBirth, ref gender, ref errorDesc);
                }
            }
            catch (SpecialException exc)
            {
                errorDesc = exc.Message;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }

            return false;
        }

        /// <summary>
        /// Podpisywanie danych w wybranym formacie XML
        /// </summary>
        /// <param name="docToSign">Dokument do podpisu</param>
        /// <param name="showGui">Czy pokazywać okna graficzne</param>
        /// <param name="onlyQualified">Rzyjmować tylko kwalifikowane podpisy</param>
        /// <param name="withVerifySign">Weryfikuj podpis po podpisie</param>
        /// <param name="returnOnlyDigitialSign">Czy odesłać wynik  podpisu</param>
        /// <param name="showCerts">Czy pokazywać okno z certyfikatami po drodze</param>
        /// <param name="pin">Pin do karty</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <param name="xmlResult">Wynik podpisu</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static bool eDeklaracje(String docToSign, bool onlyQualified, bool withVerifySign, bool returnOnlyDigitialSign, Boolean showGui, Boolean showCerts, String pin, out string errorDesc, out String xmlResult)
        {
            xmlResult = null;

            try
            {

                MakeTaskListType makeTaskList = new MakeTaskListType();
                makeTaskList.MakeSigningTask = new MakeSigningTaskType[] { new MakeSigningTaskType() };
                makeTaskList.MakeSigningTask[0].MakeSigningTaskProperties = new MakeSigningTaskPropertiesType();
                makeTaskList.MakeSigningTask[0].MakeSigningTaskProperties.SignatureFormat = MakeSigningTaskPropertiesTypeSignatureFormat.EDEKLARACJE;
                makeTaskList.MakeSigningTask[0].MakeSigningTaskProperties.DataEmbedding = true;
                makeTaskList.MakeSigningTask[0].DataToSign = new DataObjectType[] { new DataObjectType() };
                makeTaskList.MakeSigningTask[0].DataToSign[0].Item = Encoding.UTF8.GetBytes(docToSign);

                Boolean result = DirectToJarApi(Utils.ToXmlDocumentString(makeTaskList),
                       onlyQualified, returnOnlyDigitialSign, withVerifySign,
                       showGui, showCerts, pin,
                       true,
                       out errorDesc, out xmlResult);

                return result;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }
            return false;
        }

        /// <summary>
        /// Signs a PDF file to a target path as PAdES. Only the two paths go into the task, so the
        /// Java side reads and writes the files itself. Verification is always off. The source must
        /// exist, and the target path only has to be non-empty.
        /// </summary>
        public static Boolean SignPDF(String pathToSourcePDF, String pathToSignedPDF,
                                        bool onlyQualified, Boolean showGui, Boolean showCerts, String pin,
                                        out string errorDesc)
        {
            if (String.IsNullOrEmpty(pathToSourcePDF) || (!File.Exists(pathToSourcePDF)))
            {
                errorDesc = "Nieprawidłowa ścieżka do pliku PDF do podpisu.";

                return false;
            }

            if (String.IsNullOrEmpty(pathToSignedPDF))
            {
                errorDesc = "Nieprawidłowa ścieżka do pliku PDF z podpisem.";

                return false;
            }

            try
            {
                XmlNode element = KirHelper.CommonSignTaskList("PAdES", false, false,
                                                KirHelper.PreparePath(pathToSourcePDF),
                                                KirHelper.PreparePath(pathToSignedPDF));

                string xml = Utils.ToXmlDocumentString(element);

                string xmlResult = null;
                Boolean result = DirectToJarApi(xml,
                       onlyQualified, false, false,
                       showGui, showCerts, pin,
                       false,
                       out errorDesc, out xmlResult, true);

                return result;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }

            return false;
        }

        /// <summary>
        /// Podpis XML-a po PÓŁ wskazanym XPath
        /// </summary>
        /// <param name="pathToSource">Plik do podpisu</param>
        /// <param name="pathToTarget">miejsce z plikiem podpisanym</param>
        /// <param name="xpath">Dla jakich pól podpisywać</param>
        /// <param name="onlyQualified">Rzyjmować tylko kwalifikowane podpisy</param>
        /// <param name="showGui">Czy pokazywać okna graficzne</param>
        /// <param name="showCerts">Czy pokazywać okno z certyfikatami po drodze</param>
        /// <param name="pin">Pin do karty</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static Boolean SignXML(String pathToSource, String pathToTarget, String xpath,
            bool onlyQualified,
            Boolean showGui, Boolean showCerts, String pin,
            out string errorDesc)
        {
            errorDesc = string.Empty;

            if (String.IsNullOrEmpty(pathToSource) || (!File.Exists(pathToSource)))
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
                System.Xml.XPath.XPathExpression.Compile(xpath);
            }
            catch (System.Xml.XPath.XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {
                String fileContent = null;
                try
                {
                    fileContent = File.ReadAllText(pathToSource);
                }
                catch (Exception e)
                {
                    errorDesc = "Nie można odczytać pliku do podpisu: " + e.ToString();
                    return false;
                }
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(fileContent);
                }
                catch (Exception e)
                {
                    errorDesc = "Plik do podpisu nie zawiera poprawnej zawartości: " + e.ToString();
                    return false;
                }
                XmlNode node = doc.SelectSingleNode(xpath);

                if (node != null)
                {
                    XmlNode element = KirHelper.CommonSignTaskList("EPO-XAdES-BES", true, true, System.Xml.Linq.XDocument.Parse(node.OuterXml).ToString());

                    String xmlResult = null;
                    // Called with returnOnlyDigitialSign true and withVerifySign false, whatever
                    // the caller wanted.
                    Boolean result = DirectToJarApi(
                           Utils.ToXmlDocumentString(element),
                           onlyQualified, true, false,
                           showGui, showCerts, pin,
                            false,
                           out errorDesc, out xmlResult);

                    if (result)
                    {
                        try
                        {
                            File.WriteAllText(pathToTarget, xmlResult);
                        }
                        catch (Exception e)
                        {
                            errorDesc = "Nie można zapisać pliku z podpisem: " + e.ToString();
                            return false;
                        }
                        return true;
                    }
                }
                else
                {
                    errorDesc = "Niepoprawny XPath";
                }
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }

            return false;
        }

        #endregion
    }
}
