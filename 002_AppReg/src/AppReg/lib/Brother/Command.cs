/*
 * Runs an external command-line tool for one operation and reports failures as CommandException. A
 * caller sets ToolPath and gives the operation and its arguments through the constructor or
 * AddArgument. Execute then builds the argument string, starts the tool with no window, waits for
 * it to exit and keeps its exit code. A nonzero code is turned into a message by GetErrorFromCode,
 * and GetLastError returns that message for the last run. ChangeOperation readies the object for
 * the next run by swapping the operation and dropping all arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace AppReg.lib.Brother
{
    class Command
    {
        /// <summary>
        /// Written first on the tool's command line; Execute refuses to run when it is null or
        /// empty.
        /// </summary>
        private string _operation;
        public string ToolPath { set; get; }
        /// <summary>
        /// Exit code of the last run. It is -1 until a run finishes, and again after
        /// ChangeOperation or a failed start, which maps to the -1 entry of the error table.
        /// </summary>
        private int _errorCode;
        /// <summary>
        /// Maps an argument name to its value; a null or empty value makes the argument a bare
        /// flag. Dictionary.Add throws on a repeated name.
        /// </summary>
        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>();

        public Command(string operation, Dictionary<string, string> arguments = null)
        {
            _operation = operation;

            // A dictionary passed here is used as is, so later AddArgument calls and
            // ChangeOperation's Clear change the caller's own dictionary.
            if (arguments != null)
            {
                _arguments = arguments;
            }
        }

        public void AddArgument(string argument)
        {
            _arguments.Add(argument, null);
        }

        public void AddArgument(string argument, string value)
        {
            _arguments.Add(argument, value);
        }

        public void AddArgument(string argument, List<string> value)
        {
            // Each item is quoted and the items are joined with spaces, then the outer quotes are
            // trimmed because Execute adds them back. For example ["a", "b"] gives a" "b here and
            // "a" "b" on the command line. An empty list gives an empty value, so only the flag is
            // written.
            var valueString = string.Join(" ", value.Select(x => "\"" + x + "\"")).Trim('"');
            _arguments.Add(argument, valueString);
        }

        public void ChangeOperation(string operation)
        {
            _errorCode = -1;
            _operation = operation;
            _arguments.Clear();
        }

        public void Execute()
        {
            // Reset first so a failed start leaves -1 rather than the previous run's code.
            _errorCode = -1;

            if (string.IsNullOrEmpty(_operation))
            {
                throw new CommandException("", "Nie określono operacji");
            }

            try
            {
                using (Process process = new Process())
                {
                    var arguments = new StringBuilder(_operation);

                    if (_arguments.Count > 0)
                    {
                        // For example, operation x with {a: null, b: "1"} becomes x --a --b "1",
                        // in the dictionary's enumeration order.
                        foreach (KeyValuePair<string, string> arg in _arguments)
                        {
                            arguments.Append(" --" + arg.Key);
                            if (!string.IsNullOrEmpty(arg.Value))
                            {
                                arguments.Append(" \"" + arg.Value + "\"");
                            }
                        }
                    }

                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.FileName = ToolPath;
                    process.StartInfo.Arguments = arguments.ToString();
                    process.Start();
                    // Blocks until the tool exits; there is no timeout.
                    process.WaitForExit();

                    _errorCode = process.ExitCode;
                }
            }
            catch (Exception e)
            {
                // Only start and wait failures land here; the message is carried over, but the
                // original exception is not kept.
                throw new CommandException(_operation, e.Message);
            }

            // Checked outside the try, so this exception is not wrapped again by the catch above.
            if (_errorCode != 0)
            {
                throw new CommandException(_operation, GetLastError(), _errorCode);
            }
        }

        public string GetLastError()
        {
            return GetErrorFromCode(_errorCode);
        }

        public string GetErrorFromCode(int code)
        {
            // Built anew on each call; a repeated key in the initializer would make every call
            // throw.
            Dictionary<int, string> errorCodes = new Dictionary<int, string>
            {
                { -1, "Błąd komendy" },
                { 80009, "Konto administratora zablokowane" },
                { 80023, "Już aktywowano" },
                { 80054, "Już ustawiono" },
                { 80030, "Cannot convert to PJL" },
                { 80031, "Cannot convert to Setting file" },
                { 80015, "Błąd łączności" },
                { 80032, "Deploy results mismatch" },
                { 80035, "Wewnętrzny błąd urządzenia" },
                { 80007, "Urządzenie jest zajęte" },
                { 80011, "Nie znaleziono pliku" },
                { 80010, "Błąd zapisu pliku" },
                { 80033, "Wymagana aktualizacja firmware" },
                { 80052, "Błąd wewnętrzny" },
                { 80029, "Invalid deploy setting file" },
                { 80026, "Nieprawidłowy plik" },
                { 80022, "Błąd licencji" },
                { 80034, "Wymagana nowa wersja schematu" },
                { 80008, "Niewspierane" },
                { 80067, "Częściowo ukończone" },
                { 80005, "Nieprawidłowe hasło" },
                { 80012, "Błąd uprawnień" },
                { 80006, "Niepoprawny numer seryjny" },
                { 80014, "Błąd komunikacji z serwerem" },
                { 80021, "Upłynął czas sesji" },
                { 80013, "Błąd komunikacji SNMP" },
                { 80055, "Błąd zabezpieczeń SNMP v3" },
                { 80068, "Rozwiązanie niewspierane" },
                { 80020, "Niautoryzowana próba dostępu" },
                { 80203, "Universal Print Internal error" },
                { 80205, "Universal Print Internal error – Length excess" },
                { 80201, "Universal Print Internal error – Unready" },
                { 80204, "Universal Print Internal error – Unsupported" },
                { 80202, "Universal Print Registration Refused" },
                { 80071, "Nieopoprawne hasło początkowe" },
                { 80083, "Niepoprawne hasło początkowe przy restarcie" },
                { 70001, "Wymagana zgoda licencji" },
                { 70002, "Failed to convert due to the wrong file or version" },
                { 70003, "Nie udało się utworzyć paczki" },
                { 70004, "Nie udało się wypakować paczki" },
                { 70007, "Błąd odczytu danych sieciowych z pliku" },
                { 70009, "Niepoprawny parametr" },
                { 70010, "Failed to execute the functions using the deployment profile in one or more devices" },
                { 70011, "Wrong deployment profile" },
                { 70012, "Wrong delimiter" },
                { 70013, "The new administrator password has fewer than eight characters" },
                { 70014, "The new administrator password is weak" },
                { 70015, "Failed to decrypt the DKEY file" },
                { 70016, "Failed to decrypt the deployment profile" },
                { 70017, "Failed to apply filter" }
            };

            if (errorCodes.ContainsKey(code))
            {
                return errorCodes[code];
            }

            // A code missing from the table, such as 12345, comes back as the fallback text
            // followed by the number.
            return "Niezdefiniowany kod błędu: " + code.ToString();
        }
    }

    [Serializable]
    class CommandException : Exception
    {
        public CommandException()
        {
        }

        /// <summary>
        /// The message is the fixed prefix, the command and the text, so command x with text t ends
        /// in "x: t".
        /// </summary>
        public CommandException(string cmd, string msg) : base("Błąd komendy " + cmd + ": " + msg)
        {
        }

        /// <summary>
        /// As above, with the code appended in parentheses, such as "x: t (5)".
        /// </summary>
        public CommandException(string cmd, string msg, int code) : base(string.Format("Błąd komendy {0}: {1} ({2})", cmd, msg, code))
        {
        }
    }
}
