/*
 * Header and shared types for ELDATIA messages, written for XmlSerializer. Each class's XmlType
 * puts it in one of the two namespaces in Namespaces, and members marked XmlAttribute become
 * attributes instead of child elements. A request header combines login data, the client
 * transaction and the calling software. A response transaction carries both the client's
 * identifier and the one the system assigns.
 */
using System.Xml.Serialization;

namespace dorleNor.Common.Library.ELDATIA
{
    /// <summary>
    /// Przestrzenie nazw XML komunikatów usług ELDATIA (typy danych i elementy żądań/odpowiedzi).
    /// </summary>
    public static class Namespaces
    {
        /// <summary>
        /// Content types use Types, and the top-level request and response elements use Wsdl.
        /// Changing either value moves every type that refers to it into a different XML namespace.
        /// </summary>
        public const string Types = "urn:types.nmvs.eu:v5.0";
        public const string Wsdl = "urn:wsdltypes.nmvs.eu:v5.0";
    }

    /// <summary>
    /// Nagłówek żądania: dane logowania, transakcja klienta i oprogramowanie wywołujące.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class RequestHeaderData_Type
    {
        /// <summary>
        /// Each of the three parts becomes a child element named after its property.
        /// </summary>
        public RequestAuthHeaderData_Type Auth { get; set; }

        public RequestTransactionHeaderData_Type Transaction { get; set; }

        public UserSoftware_Type UserSoftware { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class RequestAuthHeaderData_Type
    {
        public string ClientLoginId { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class RequestTransactionHeaderData_Type
    {
        public string ClientTrxId { get; set; }

        public string Language { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class UserSoftware_Type
    {
        /// <summary>
        /// Lower-case property names become attribute names exactly as written, for example name,
        /// supplier and version on the software element.
        /// </summary>
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string supplier { get; set; }

        [XmlAttribute]
        public string version { get; set; }
    }

    /// <summary>
    /// Transakcja w odpowiedzi: identyfikator klienta i nadany przez system (NMVSTrxId).
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class ResponseTransactionHeaderData_Type
    {
        public string ClientTrxId { get; set; }

        /// <summary>
        /// NMVSTrxId is the identifier that a G196 results request later sends back as
        /// RefNMVSTrxId.
        /// </summary>
        public string NMVSTrxId { get; set; }
    }

    /// <summary>
    /// Partia: numer i data ważności (RRMMDD).
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class BaseBatch_Type
    {
        public string Id { get; set; }

        public string ExpDate { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class RequestPack_Type
    {
        /// <summary>
        /// The serial number is written as an sn attribute of the pack element, not as a child
        /// element.
        /// </summary>
        [XmlAttribute]
        public string sn { get; set; }
    }

    /// <summary>
    /// AnonymousType means the serializer uses no type name of its own for these. An empty class
    /// serializes as an element with no content.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class PingRequest
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class PingResponse
    {
    }
}
