using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Typ zwracany dla usługi weryfikacji statusu certyfikatu
    /// </summary>
    public enum CertificateStatusTypes
    {
        Good,
        Revoked,
        Unknown
    }

    /// <summary>
    /// Typ zasobu, po który należy się zgłosić do OCSP
    /// </summary>
    public enum ContentTypes
    {
        Default,
        OCSP,
        Crl
    }

    internal enum DigitalSignMethodTypes
    {
        TaskList,
        GetCerts
    }

    /// <summary>
    /// These prefixes mark each log line's kind, so changing a value changes the log format that
    /// readers of the log rely on.
    /// </summary>
    internal static class LoggerPrefix
    {
        /// <summary>
        /// Paired with the WriteInParam and WriteOutParam calls, and FUNC IN and FUNC OUT with
        /// WriteFuncIn and WriteFuncOut.
        /// </summary>
        public const string PARAM_IN = "PARAM IN";
        public const string PARAM_OUT = "PARAM OUT";
        public const string FUNC_IN = "FUNC IN";
        public const string FUNC_OUT = "FUNC OUT";
        public const string INFO = "INFO";
        public const string ERROR = "ERROR";
    }

    internal enum PZUrlTypes
    {
        Signing,
        MultiSign
    }

    /// <summary>
    /// Chooses the SOAP envelope version used when building requests.
    /// </summary>
    public enum SoapVersion
    {
        Soap11,
        Soap12
    }
}
