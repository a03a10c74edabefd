/*
 * Looks up the class by name in the assembly that holds Logger and picks the first public static
 * overload whose number of non-out parameters equals the number of values given. It converts each
 * value to its parameter's type, invokes the method, and prints the return value and then every
 * ref and out parameter. Exit code 2 means too few arguments; lookup, conversion and invocation
 * failures surface as exceptions.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Runner
{
    /// <summary>
    /// Does the native caller's part: calls a public static method of dorleNor.Common.Library.
    /// Usage: Runner.exe Class Method [arg ...]  (out parameters are skipped; "(null)" passes null,
    /// byte[] takes Base64, string[] takes items separated by '|', other types (lists of objects) take JSON).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Runner.exe Class Method [arg ...]");
                return 2;
            }

            Type type = typeof(dorleNor.Common.Library.Logger).Assembly.GetType("dorleNor.Common.Library." + args[0], true);
            string[] values = args.Skip(2).ToArray();
            // Overloads are told apart only by argument count; if two overloads have the same
            // count, whichever GetMethods returns first is used.
            MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.Name == args[1] && m.GetParameters().Count(p => !p.IsOut) == values.Length);

            ParameterInfo[] parameters = method.GetParameters();
            object[] call = new object[parameters.Length];
            int next = 0;
            // Out parameters stay null in call and take no input value, because next advances
            // through the values separately from i. Example: for (int a, out string b, string c)
            // with inputs "1" and "x", call[0] and call[2] are filled.
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!parameters[i].IsOut)
                {
                    call[i] = Convert(values[next++], parameters[i].ParameterType);
                }
            }

            object result = method.Invoke(null, call);
            if (method.ReturnType != typeof(void))
            {
                Console.WriteLine("return: " + Format(result));
            }

            // IsByRef is true for both ref and out parameters, so the values they hold after the
            // call are read back from call.
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef)
                {
                    Console.WriteLine(parameters[i].Name + ": " + Format(call[i]));
                }
            }

            return 0;
        }

        private static object Convert(string value, Type type)
        {
            // A ref parameter's type is a by-ref type; the text must be converted to its element
            // type instead.
            type = type.IsByRef ? type.GetElementType() : type;
            if (value == "(null)")
            {
                return null;
            }

            if (type == typeof(byte[]))
            {
                return System.Convert.FromBase64String(value);
            }

            if (type == typeof(string[]))
            {
                return value.Split('|');
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }

            // IConvertible types such as numbers, bool, string and DateTime go through ChangeType
            // using the current culture; any other type is read as JSON.
            return typeof(IConvertible).IsAssignableFrom(type) ? System.Convert.ChangeType(value, type) : Newtonsoft.Json.JsonConvert.DeserializeObject(value, type);
        }

        private static string Format(object value)
        {
            if (value is byte[] bytes)
            {
                return System.Convert.ToBase64String(bytes);
            }

            if (value is string[] items)
            {
                return string.Join("|", items);
            }

            // Lists other than byte[] and string[], arrays included, are printed as JSON.
            if (value is System.Collections.IList list)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(list);
            }

            return value == null ? "(null)" : value.ToString();
        }
    }
}
