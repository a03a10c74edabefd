/*
 * Pairs a success flag with a message, both given to the constructor.
 */
using System.Xml.Serialization;
using AppReg.models;

namespace AppReg.models
{
    public class InstallResult
    {
        public bool Result { get; set; }
        public string Message { get; set; }

        public InstallResult(bool result, string message)
        {
            Result = result;
            Message = message;
        }
    }
}
