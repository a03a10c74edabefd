// Types of the mixed-bulk service's messages (namespace urn:wsdltypes.nmvs.eu:v5.0 for the request and
// response elements, urn:types.nmvs.eu:v5.0 for their content), the message contracts of
// IMixedBulkServices and its client, in the shape ELDATIAMixedBulkService reads and writes.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace dorleNor.Common.Library.ELDATIA.MixedBulkServices
{
    /// <summary>
    /// Zgłoszenie partii operacji (G195).
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G195Request
    {
        /// <summary>
        /// A G195 request sends a whole list of operations in one message, under the same header
        /// fields as a single call.
        /// </summary>
        public RequestHeaderData_Type Header { get; set; }

        public RequestMixedBulkData_Type Body { get; set; }
    }

    /// <summary>
    /// Pobranie wyników zgłoszonej partii (G196) po jej NMVSTrxId.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G196Request
    {
        /// <summary>
        /// The body carries only RefNMVSTrxId, the system transaction identifier of a submitted
        /// batch. A results request therefore depends on an earlier G195 submission.
        /// </summary>
        public RequestHeaderData_Type Header { get; set; }

        public I6_ResultTransactionData_Type Body { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class I6_ResultTransactionData_Type
    {
        public string RefNMVSTrxId { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class RequestMixedBulkData_Type
    {
        /// <summary>
        /// TrxList is written as one TrxList element with a TrxItem child per array entry. A null
        /// array leaves the element out, and an empty array gives an empty TrxList.
        /// </summary>
        [XmlArrayItem("TrxItem")]
        public RequestMixedBulkData_TypeTrxItem[] TrxList { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Types)]
    public class RequestMixedBulkData_TypeTrxItem
    {
        /// <summary>
        /// In requests, each TrxItem wraps its operation in a further Item element.
        /// </summary>
        public MixedSingle_Type Item { get; set; }
    }

    /// <summary>
    /// Jedna operacja partii: rodzaj (G110, G120, G130, G150), produkt, opakowanie i transakcja klienta.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class MixedSingle_Type
    {
        /// <summary>
        /// The operation kind is an enum written as an attribute, so each item in the list can be a
        /// different operation.
        /// </summary>
        [XmlAttribute]
        public CatalogUseCaseMixed_Type reqType { get; set; }

        public RequestProduct_Type Product { get; set; }

        public RequestPack_Type Pack { get; set; }

        /// <summary>
        /// Each operation carries its own Transaction, so every item has its own client transaction
        /// identifier, separate from the one in the request header.
        /// </summary>
        public RequestTransactionHeaderData_Type Transaction { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class RequestProduct_Type
    {
        public ProductIdentifier_Type ProductCode { get; set; }

        public BaseBatch_Type Batch { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ProductIdentifier_Type
    {
        /// <summary>
        /// Serialized as &lt;ProductCode scheme="..."&gt;value&lt;/ProductCode&gt;: the scheme is
        /// an attribute and Value is the element text.
        /// </summary>
        [XmlAttribute]
        public CatalogProductSchema_Type scheme { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// Odpowiedź na zgłoszenie partii: nagłówek i kod wyniku.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class O2_Bulk_Type
    {
        public Header_Type Header { get; set; }

        public ResponseBulkData_Type Body { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ResponseBulkData_Type
    {
        /// <summary>
        /// The submission answer holds only a return code. Per-operation results come from a
        /// separate G196 call.
        /// </summary>
        public ReturnCode_Type ReturnCode { get; set; }
    }

    /// <summary>
    /// Wyniki partii: wynik każdej operacji i kod wyniku całości.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class O5_ResultMixedBulk_Type
    {
        public Header_Type Header { get; set; }

        public ResponseResultMixedBulkData_Type Body { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ResponseResultMixedBulkData_Type
    {
        /// <summary>
        /// In responses, each TrxItem element is the result object itself, with no extra Item
        /// wrapper as requests have.
        /// </summary>
        [XmlArrayItem("TrxItem")]
        public ResponseMixedSingle_Type[] TrxList { get; set; }

        public ReturnCode_Type ReturnCode { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ResponseMixedSingle_Type
    {
        [XmlAttribute]
        public CatalogUseCaseMixed_Type reqType { get; set; }

        public ResponseTransactionHeaderData_Type Transaction { get; set; }

        public ResponseProduct_Type Product { get; set; }

        public ResponsePack_Type Pack { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ResponseProduct_Type
    {
        public ProductIdentifier_Type ProductCode { get; set; }

        public BaseBatch_Type Batch { get; set; }

        /// <summary>
        /// Under the XmlSerializer convention, IntermarketFlagSpecified decides whether
        /// IntermarketFlag is written. On reading, it is set when the element is present. XmlIgnore
        /// keeps the companion itself out of the XML.
        /// </summary>
        public bool IntermarketFlag { get; set; }

        [XmlIgnore]
        public bool IntermarketFlagSpecified { get; set; }

        public string NHRN { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ResponsePack_Type
    {
        [XmlAttribute]
        public string sn { get; set; }

        [XmlAttribute]
        public CatalogState_Type state { get; set; }

        /// <summary>
        /// Reasons are written as repeated Reason elements directly under the pack element, with no
        /// wrapper. A null array writes none.
        /// </summary>
        [XmlElement("Reason")]
        public CatalogStateReason_Type[] Reason { get; set; }

        /// <summary>
        /// Each operation's pack has its own return code, in addition to the return code for the
        /// whole list in ResponseResultMixedBulkData_Type.
        /// </summary>
        public ReturnCode_Type ReturnCode { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class Header_Type
    {
        /// <summary>
        /// Notifications are repeated elements with no wrapper, and there may be none.
        /// </summary>
        [XmlElement("Notification")]
        public Notification_Type[] Notification { get; set; }

        public ResponseTransactionHeaderData_Type Transaction { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class Notification_Type
    {
        [XmlAttribute]
        public CatalogNotificationCode_Type notificationCode { get; set; }

        [XmlText]
        public string notificationDesc { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ReturnCode_Type
    {
        /// <summary>
        /// The code is an enum attribute, and desc is the element's text content.
        /// </summary>
        [XmlAttribute]
        public CatalogReturnCode_Type code { get; set; }

        [XmlText]
        public string desc { get; set; }
    }

    /// <summary>
    /// These types have no members, so an instance serializes as an element with no content.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class RequestData_Type
    {
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ManualRequestData_Type
    {
    }

    /// <summary>
    /// IsWrapped = false places the body member directly in the SOAP body, with no operation
    /// wrapper. The element takes the field's name, PingRequest, in the Wsdl namespace.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class PingMixedBulkRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public PingRequest PingRequest;
    }

    [MessageContract(IsWrapped = false)]
    public class PingMixedBulkResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public PingResponse PingResponse;
    }

    /// <summary>
    /// The response adds nothing to O2_Bulk_Type except an anonymous type in the Wsdl namespace for
    /// the top-level element.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G195Response : O2_Bulk_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G195SubmitBulkTransactionRequest
    {
        /// <summary>
        /// The G195Request field becomes the body's root element, so renaming the field would
        /// change the element name on the wire.
        /// </summary>
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G195Request G195Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G195SubmitBulkTransactionResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G195Response G195Response;
    }

    /// <summary>
    /// The response adds nothing to O5_ResultMixedBulk_Type except an anonymous type in the Wsdl
    /// namespace for the top-level element.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G196Response : O5_ResultMixedBulk_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G196RequestBulkTransactionResultRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G196Request G196Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G196RequestBulkTransactionResultResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G196Response G196Response;
    }

    /// <summary>
    /// Callers work only with G195 and G196 types. Each method wraps its request in the matching
    /// message contract, calls the channel and returns the response element from the reply.
    /// </summary>
    public class MixedBulkServicesClient : ClientBase<IMixedBulkServices>
    {
        /// <summary>
        /// Takes the binding and address as GetBinding and GetEndpointAddress build them. The
        /// client certificate is set separately, through ConfigureServiceClient.
        /// </summary>
        public MixedBulkServicesClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public G195Response G195SubmitBulkTransaction(G195Request request)
        {
            // Submits the batch. The returned header's NMVSTrxId is what a later G196 request
            // refers to.
            return Channel.G195SubmitBulkTransaction(new G195SubmitBulkTransactionRequest { G195Request = request }).G195Response;
        }

        public G196Response G196RequestBulkTransactionResult(G196Request request)
        {
            // Fetches the results of a submitted batch. A SOAP fault raised here reaches the
            // caller as FaultException, which GetResult maps to HandledException.
            return Channel.G196RequestBulkTransactionResult(new G196RequestBulkTransactionResultRequest { G196Request = request }).G196Response;
        }
    }
}
