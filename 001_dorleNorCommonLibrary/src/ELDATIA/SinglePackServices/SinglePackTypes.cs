// Types of the single-pack service's messages (namespace urn:wsdltypes.nmvs.eu:v5.0 for the request and
// response elements, urn:types.nmvs.eu:v5.0 for their content), the message contracts of
// ISinglePackServices and its client, in the shape ELDATIASinglePackService reads and writes.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace dorleNor.Common.Library.ELDATIA.SinglePackServices
{
    /// <summary>
    /// Żądanie dotyczące jednego opakowania: nagłówek i dane opakowania.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class I1_SinglePack_Type
    {
        /// <summary>
        /// The request shape for operations on one scanned pack: the header plus a body with
        /// product and pack. G110, G120, G130, G140, G150 and G160 requests derive from it.
        /// </summary>
        public RequestHeaderData_Type Header { get; set; }

        /// <summary>
        /// The body type is RequestData_Type from this namespace, which has Product and Pack
        /// members. It is not the empty class of the same name in the bulk namespace.
        /// </summary>
        public RequestData_Type Body { get; set; }
    }

    /// <summary>
    /// Żądanie z ręcznie wprowadzonymi danymi opakowania.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class I2_ManualSinglePack_Type
    {
        /// <summary>
        /// This has the same members and body type as I1_SinglePack_Type and differs only in type
        /// name. The G112 and G122 requests derive from it.
        /// </summary>
        public RequestHeaderData_Type Header { get; set; }

        public RequestData_Type Body { get; set; }
    }

    /// <summary>
    /// Wycofanie wcześniejszej operacji na opakowaniu (RefClientTrxId).
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class I3_UndoSinglePack_Type
    {
        /// <summary>
        /// The undo shape: its body adds RefClientTrxId to product and pack. The G121, G123, G141
        /// and G151 requests derive from it.
        /// </summary>
        public RequestHeaderData_Type Header { get; set; }

        public RequestUndoSingleData_Type Body { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class RequestData_Type
    {
        /// <summary>
        /// Product holds the product code and batch. Pack holds only the serial number, as the sn
        /// attribute.
        /// </summary>
        public RequestProduct_Type Product { get; set; }

        public RequestPack_Type Pack { get; set; }
    }

    /// <summary>
    /// XmlSerializer writes base-class members before derived ones, so RefClientTrxId comes after
    /// Product and Pack in the body.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class RequestUndoSingleData_Type : RequestData_Type
    {
        /// <summary>
        /// This is the client transaction identifier of the earlier operation that this request
        /// reverses.
        /// </summary>
        public string RefClientTrxId { get; set; }
    }

    /// <summary>
    /// Same XML shape as the bulk service's RequestProduct_Type, but declared separately in this C#
    /// namespace.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class RequestProduct_Type
    {
        public ProductIdentifier_Type ProductCode { get; set; }

        public BaseBatch_Type Batch { get; set; }
    }

    /// <summary>
    /// Kod produktu (wartość) z jego schematem (atrybut scheme).
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class ProductIdentifier_Type
    {
        /// <summary>
        /// Serialized as &lt;ProductCode scheme="..."&gt;value&lt;/ProductCode&gt;, with the scheme
        /// enum as an attribute and the code as text.
        /// </summary>
        [XmlAttribute]
        public CatalogProductSchema_Type scheme { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// Odpowiedź dotycząca jednego opakowania: nagłówek (powiadomienia, transakcja) i stan opakowania z kodem wyniku.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class O1_SinglePack_Type
    {
        /// <summary>
        /// Every single-pack response (G110 through G160) has this shape: the header with
        /// notifications and transaction, plus the body with the pack state and return code.
        /// </summary>
        public Header_Type Header { get; set; }

        public ResponseData_Type Body { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class Header_Type
    {
        /// <summary>
        /// Notifications are repeated Notification elements with no wrapper. A null array means
        /// none came back.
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
    public class ResponseData_Type
    {
        /// <summary>
        /// Unlike the bulk response, the return code sits at body level rather than inside Pack.
        /// </summary>
        public ResponseProduct_Type Product { get; set; }

        public ResponsePack_Type Pack { get; set; }

        public ReturnCode_Type ReturnCode { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ResponseProduct_Type
    {
        /// <summary>
        /// The Specified companion follows the XmlSerializer convention: when it is false,
        /// IntermarketFlag is treated as absent, so a false flag with no element is not the same as
        /// an explicit false.
        /// </summary>
        public bool IntermarketFlag { get; set; }

        [XmlIgnore]
        public bool IntermarketFlagSpecified { get; set; }

        /// <summary>
        /// NHRN is an optional element, and it stays null when the response omits it.
        /// </summary>
        public string NHRN { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ResponsePack_Type
    {
        /// <summary>
        /// The serial number and the pack state both arrive as attributes of the pack element.
        /// </summary>
        [XmlAttribute]
        public string sn { get; set; }

        [XmlAttribute]
        public CatalogState_Type state { get; set; }

        /// <summary>
        /// Reasons arrive as repeated Reason elements directly under the pack element.
        /// </summary>
        [XmlElement("Reason")]
        public CatalogStateReason_Type[] Reason { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ReturnCode_Type
    {
        /// <summary>
        /// The code is an enum attribute, and desc is the element's text.
        /// </summary>
        [XmlAttribute]
        public CatalogReturnCode_Type code { get; set; }

        [XmlText]
        public string desc { get; set; }
    }

    /// <summary>
    /// The unwrapped contract puts the empty PingRequest element, in the Wsdl namespace, straight
    /// into the SOAP body.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class PingSinglePackRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public PingRequest PingRequest;
    }

    [MessageContract(IsWrapped = false)]
    public class PingSinglePackResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public PingResponse PingResponse;
    }

    /// <summary>
    /// Each operation follows the same pattern. A request class inherits its input shape and adds
    /// only an anonymous type in the Wsdl namespace. A response class does the same over
    /// O1_SinglePack_Type. Two message contracts then carry these as the unwrapped SOAP body.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G110Request : I1_SinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G110Response : O1_SinglePack_Type
    {
    }

    /// <summary>
    /// The body element is named after the field, G110Request. Renaming the field changes the
    /// element on the wire.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class G110VerifyRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G110Request G110Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G110VerifyResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G110Response G110Response;
    }

    /// <summary>
    /// A manual-entry verification request. Its body type is the same as for a scanned pack; only
    /// the type name differs.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G112Request : I2_ManualSinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G112Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G112ManualVerifyRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G112Request G112Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G112ManualVerifyResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G112Response G112Response;
    }

    /// <summary>
    /// The dispense request takes the same input as verification.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G120Request : I1_SinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G120Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G120DispenseRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G120Request G120Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G120DispenseResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G120Response G120Response;
    }

    /// <summary>
    /// The undo of a dispense carries RefClientTrxId, the client transaction identifier of the
    /// dispense being reversed.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G121Request : I3_UndoSinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G121Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G121UndoDispenseRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G121Request G121Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G121UndoDispenseResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G121Response G121Response;
    }

    /// <summary>
    /// The manual-entry variant of dispense, built on I2_ManualSinglePack_Type.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G122Request : I2_ManualSinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G122Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G122DispenseManualEntryRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G122Request G122Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G122DispenseManualEntryResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G122Response G122Response;
    }

    /// <summary>
    /// Reverses a manual-entry dispense, using the same undo shape as G121.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G123Request : I3_UndoSinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G123Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G123UndoDispenseManualEntryRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G123Request G123Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G123UndoDispenseManualEntryResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G123Response G123Response;
    }

    /// <summary>
    /// The destroy request uses the single-pack input shape.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G130Request : I1_SinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G130Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G130DestroyRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G130Request G130Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G130DestroyResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G130Response G130Response;
    }

    /// <summary>
    /// The export request uses the single-pack input shape, and its undo is G141.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G140Request : I1_SinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G140Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G140ExportRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G140Request G140Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G140ExportResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G140Response G140Response;
    }

    /// <summary>
    /// Reverses an export, using the undo shape with RefClientTrxId.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G141Request : I3_UndoSinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G141Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G141UndoExportRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G141Request G141Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G141UndoExportResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G141Response G141Response;
    }

    /// <summary>
    /// The sample request uses the single-pack input shape, and its undo is G151.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G150Request : I1_SinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G150Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G150SampleRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G150Request G150Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G150SampleResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G150Response G150Response;
    }

    /// <summary>
    /// Reverses a sample operation, using the undo shape.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G151Request : I3_UndoSinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G151Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G151UndoSampleRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G151Request G151Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G151UndoSampleResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G151Response G151Response;
    }

    /// <summary>
    /// The free-sample request uses the single-pack input shape.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G160Request : I1_SinglePack_Type
    {
    }

    [XmlType(AnonymousType = true, Namespace = Namespaces.Wsdl)]
    public class G160Response : O1_SinglePack_Type
    {
    }

    [MessageContract(IsWrapped = false)]
    public class G160FreeSampleRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G160Request G160Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G160FreeSampleResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G160Response G160Response;
    }

    /// <summary>
    /// An unwrapped contract whose body element is G161Request. The response contract below follows
    /// the same pattern.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class G161UndoFreeSampleRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G161Request G161Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G161UndoFreeSampleResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G161Response G161Response;
    }

    /// <summary>
    /// An unwrapped contract for the lock operation, with G170Request as the body element. G171
    /// below reverses it.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class G170LockRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G170Request G170Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G170LockResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G170Response G170Response;
    }

    [MessageContract(IsWrapped = false)]
    public class G171UndoLockRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G171Request G171Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G171UndoLockResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G171Response G171Response;
    }

    /// <summary>
    /// An unwrapped contract for marking a pack as stolen. G182 is the manual-entry form of the
    /// same operation.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class G180StolenRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G180Request G180Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G180StolenResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G180Response G180Response;
    }

    [MessageContract(IsWrapped = false)]
    public class G182StolenManualEntryRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G182Request G182Request;
    }

    [MessageContract(IsWrapped = false)]
    public class G182StolenManualEntryResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Wsdl, Order = 0)]
        public G182Response G182Response;
    }

    /// <summary>
    /// Exposes six operations as methods: G110, G120, G121, G130, G150 and G151. Each one wraps the
    /// request in its contract, calls the channel and unwraps the reply element.
    /// </summary>
    public class SinglePackServicesClient : ClientBase<ISinglePackServices>
    {
        /// <summary>
        /// Takes the binding and address as ELDATIAService builds them. The certificate must still
        /// be set before the first call, which ConfigureServiceClient does.
        /// </summary>
        public SinglePackServicesClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public G110Response G110Verify(G110Request request)
        {
            // A SOAP fault from the service surfaces here as FaultException, and it becomes
            // HandledException when the call runs through GetResult.
            return Channel.G110Verify(new G110VerifyRequest { G110Request = request }).G110Response;
        }

        public G120Response G120Dispense(G120Request request)
        {
            // Dispense sends the same body shape as verification, under the G120 element.
            return Channel.G120Dispense(new G120DispenseRequest { G120Request = request }).G120Response;
        }

        public G121Response G121UndoDispense(G121Request request)
        {
            // The undo request's body must carry the RefClientTrxId of the dispense being
            // reversed.
            return Channel.G121UndoDispense(new G121UndoDispenseRequest { G121Request = request }).G121Response;
        }

        public G130Response G130Destroy(G130Request request)
        {
            // Destroy uses the same wrap-and-unwrap path as the other operations.
            return Channel.G130Destroy(new G130DestroyRequest { G130Request = request }).G130Response;
        }

        public G150Response G150Sample(G150Request request)
        {
            // Sample uses the same wrap-and-unwrap path, and its reversal is G151UndoSample below.
            return Channel.G150Sample(new G150SampleRequest { G150Request = request }).G150Response;
        }

        public G151Response G151UndoSample(G151Request request)
        {
            // Reverses a sample with the undo body shape: the product and pack plus
            // RefClientTrxId.
            return Channel.G151UndoSample(new G151UndoSampleRequest { G151Request = request }).G151Response;
        }
    }
}
