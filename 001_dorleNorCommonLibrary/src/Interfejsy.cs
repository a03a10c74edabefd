using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Interfejs do bibliotek Common z obsługą konfiguracji w pliku XML
    /// </summary>
    public interface ICommonLibraryKonfiguracja
    {
        /// <summary>
        /// Informacja czy podpis generować przez Java
        /// </summary>
        bool? PodpisZUSPrzezJava { get; set; }
        /// <summary>
        /// Informacja czy podpis dokumentów generować przez KIR
        /// </summary>
        bool? PodpisKIR { get; set; }
        /// <summary>
        /// Konfiguracja trybu Debug
        /// </summary>
        CommonLibraryKonfiguracjaTrybDebug TrybDebug { get; set; }
    }

    /// <summary>
    /// Interfejs do konfiguracji trybu Debug dla biblioteki Common.Library.NetFw
    /// </summary>
    public interface ICommonLibraryKonfiguracjaTrybDebug
    {
        /// <summary>
        /// Czy tryb Debug jest włączony
        /// </summary>
        bool? Aktywny { get; set; }
        /// <summary>
        /// Ścieżka dla trybu Debug
        /// </summary>
        string Sciezka { get; set; }
    }

    /// <summary>
    /// Implementations sign using a hash algorithm together with the certificate information and
    /// report failure through errorDesc.
    /// </summary>
    internal interface IPKCSSignatureProvider
    {
        /// <summary>
        /// errorDesc is passed by ref, so an implementation may append to or replace the text the
        /// caller already holds.
        /// </summary>
        byte[] Sign(HashAlgorithm hashData, PKCSCertInfo certInfo, ref string errorDesc);
    }

    /// <summary>
    /// Konfiguracja do logów
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// Controls whether logging is written at all; LogPath gives the location used when it is.
        /// </summary>
        bool LogEnable { get; }

        string LogPath { get; }
    }

    internal interface IPZReference
    {
        /// <summary>
        /// Returns the action name that identifies which request an implementing reference belongs
        /// to.
        /// </summary>
        string GetActionName();
    }
}
