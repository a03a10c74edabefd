/*
 * Appends plain-text trace lines to one file through a lazily created singleton. Its Enable and
 * Path come from the IConfig passed on the first GetInstance call; later calls return that same
 * instance and ignore their argument. Each public Write method does nothing unless Enable is set.
 * Otherwise it builds a bracketed prefix, an optional timestamp and a name/value or message, and
 * passes the line to Write. Write appends under the same static lock used by GetInstance, so
 * writers in one process do not interleave, and it swallows every exception so logging never
 * breaks the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
namespace dorleNor.Common.Library
{
    public class Logger
    {
        private const string DEFAULT_PATH = @"%USERPROFILE%\AppData\Local\dorleNor.log";
        private const string DATETIME_PATTERN = "dd.MM.yyyy HH:mm:ss.fff";
        private const string LINE_SEPARATOR = "-----------------------------------------------------------------------------------";
        /// <summary>
        /// Created only inside GetInstance while objLock is held.
        /// </summary>
        private static Logger instance = null;
        private static readonly object objLock = new object();

        /// <summary>
        /// Losowy klucz skrótów wartości poufnych, nowy w każdym procesie: skróty tej samej wartości
        /// można porównać w obrębie procesu, a krótkiego PIN-u nie da się z nich odgadnąć.
        /// </summary>
        private static readonly byte[] kluczSkrotu = new HMACSHA256().Key;

        public bool Enable { get; private set; }

        public string Path { get; private set; }

        private Logger(IConfig config)
        {
            Enable = config.LogEnable;
            Path = config.LogPath;
        }

        /// <summary>
        /// The lock ensures only one instance is ever built, even when the first calls race; a null
        /// config on that first call throws in the constructor.
        /// </summary>
        public static Logger GetInstance(IConfig config)
        {
            lock (objLock)
            {
                if (instance == null)
                {
                    instance = new Logger(config);
                }

                return instance;
            }
        }

        /// <summary>
        /// When Utils.HasValue is true, the value is replaced by 64 lowercase hex characters of an
        /// HMAC under the per-process key. Equal inputs then show equal digests within one run
        /// without revealing the value; otherwise the value is logged unchanged.
        /// </summary>
        public void WriteInParamAsSHA256(string name, string value)
        {
            if (Enable)
            {
                if (Utils.HasValue(value) == true)
                {
                    value = "Skrót HMAC-SHA256 " + string.Concat(new HMACSHA256(kluczSkrotu).ComputeHash(Encoding.UTF8.GetBytes(value)).Select(x => x.ToString("x2")));
                }

                Writeln(LoggerPrefix.PARAM_IN, name, value);
            }
        }

        public void WriteInParam(string name, object value)
        {
            if (Enable)
            {
                Writeln(LoggerPrefix.PARAM_IN, name, value);
            }
        }

        /// <summary>
        /// When Utils.AnyLazy is false the entry shows empty quotes; otherwise, for example, bytes
        /// 01 02 03 are logged as Base64 AQID.
        /// </summary>
        public void WriteInParamAsBase64(string name, byte[] value)
        {
            if (Enable)
            {
                string valueBase64 = string.Empty;

                if (Utils.AnyLazy(value) == true)
                {
                    valueBase64 = "Base64 " + Convert.ToBase64String(value);
                }

                Writeln(LoggerPrefix.PARAM_IN, name, valueBase64);
            }
        }

        /// <summary>
        /// The digest here comes from Utils.ComputeSHA256, and kluczSkrotu is not used, so it is
        /// not tied to the process the way the input variant is.
        /// </summary>
        public void WriteOutParamAsSHA256(string name, string value)
        {
            if (Enable)
            {
                if (Utils.HasValue(value) == true)
                {
                    value = "Skrót SHA256 " + Utils.ComputeSHA256(Encoding.UTF8.GetBytes(value));
                }

                Writeln(LoggerPrefix.PARAM_OUT, name, value);
            }
        }

        public void WriteOutParam(string name, object value)
        {
            if (Enable)
            {
                Writeln(LoggerPrefix.PARAM_OUT, name, value);
            }
        }

        public void WriteOutParamAsBase64(string name, byte[] value)
        {
            if (Enable)
            {
                string valueBase64 = string.Empty;

                if (Utils.AnyLazy(value) == true)
                {
                    valueBase64 = "Base64 " + Convert.ToBase64String(value);
                }

                Writeln(LoggerPrefix.PARAM_OUT, name, valueBase64);
            }
        }

        /// <summary>
        /// True matches the bool parameter exactly, so this binds to the (prefix, info, bool)
        /// overload: the line is timestamped, with no quotes and no separator.
        /// </summary>
        public void WriteFuncIn(string funcName)
        {
            if (Enable)
            {
                Writeln(LoggerPrefix.FUNC_IN, funcName, true);
            }
        }

        /// <summary>
        /// Five arguments select the name/value overload: timestamped, with the result in quotes
        /// (null gives empty quotes), then a separator line.
        /// </summary>
        public void WriteFuncOut(string funcName, object result = null)
        {
            if (Enable)
            {
                Writeln(LoggerPrefix.FUNC_OUT, funcName, result, true, true);
            }
        }

        public void WriteInfo(string info)
        {
            if (Enable)
            {
                Writeln(LoggerPrefix.INFO, info, true);
            }
        }

        public void WriteError(string error)
        {
            if (Enable)
            {
                Writeln(LoggerPrefix.ERROR, error, true);
            }
        }

        private void Write(string txt, bool addLineSeparator = false)
        {
            // A null Path falls back to DEFAULT_PATH, and variables such as %USERPROFILE% are
            // expanded on each write. The separator goes after the entry's own newline. Any
            // failure, such as a missing folder or a locked file, is swallowed and the entry is
            // lost.
            try
            {
                if (addLineSeparator)
                    txt += $"{LINE_SEPARATOR}{Environment.NewLine}";

                lock (objLock)
                {
                    File.AppendAllText(Environment.ExpandEnvironmentVariables(Path ?? DEFAULT_PATH), txt, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Produces prefix, optional local time in DATETIME_PATTERN form, then name: "value";
        /// string.Format renders a null value as nothing between the quotes.
        /// </summary>
        private void Writeln(string prefix, string name, object value, bool addDateTime = false, bool addLineSeparator = false)
        {
            string text = $"[{prefix}] ";

            if (addDateTime)
                text += DateTime.Now.ToString(DATETIME_PATTERN) + " ";

            text += string.Format("{0}: \"{1}\"", name, value);

            Writeln(text, addLineSeparator);
        }

        private void Writeln(string prefix, string info, bool addDateTime = false, bool addLineSeparator = false)
        {
            string text = $"[{prefix}] ";

            if (addDateTime)
                text += DateTime.Now.ToString(DATETIME_PATTERN) + " ";

            text += info;

            Writeln(text, addLineSeparator);
        }

        /// <summary>
        /// The newline is added before Write so that an optional separator starts on its own line.
        /// </summary>
        private void Writeln(string txt, bool addLineSeparator = false)
        {
            Write(txt + Environment.NewLine, addLineSeparator);
        }
    }
}
