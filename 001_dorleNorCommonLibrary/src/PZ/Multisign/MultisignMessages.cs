/*
 * Message contracts for the multi-document signing service. Each request class fixes the wrapper
 * element name and namespace of the SOAP body. The Order of its body members sets the order in
 * which PZCallerHelper.BuildEnvelope writes them as child elements. Requests reach the wire
 * through PZReferences subclasses that add the SOAP action name.
 */
using System.ServiceModel;

namespace dorleNor.Common.Library.PZ.Multisign
{
    /// <summary>
    /// Every string field here is optional on the wire: a null field is left out of the envelope
    /// entirely rather than sent as an empty element.
    /// </summary>
    [MessageContract(WrapperName = "initRequest", WrapperNamespace = "http://ws.multisign.zp.epuap.gov.pl", IsWrapped = true)]
    public class initRequestRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string successUrl;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string failureUrl;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string requestInfo;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string authSubject;

        [MessageBodyMember(Namespace = "", Order = 4)]
        public string extra;
    }

    /// <summary>
    /// Response wrapper holding a single initRequestReturn string element.
    /// </summary>
    [MessageContract(WrapperName = "initRequestResponse", WrapperNamespace = "http://ws.multisign.zp.epuap.gov.pl", IsWrapped = true)]
    public class initRequestResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string initRequestReturn;
    }

    [MessageContract(WrapperName = "addDocumentToRequest", WrapperNamespace = "http://ws.multisign.zp.epuap.gov.pl", IsWrapped = true)]
    public class addDocumentToRequestRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string requestUrl;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string documentInfo;

        /// <summary>
        /// Being an int, requestWideId is never null, so BuildEnvelope always writes it, including
        /// a default value of 0.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2)]
        public int requestWideId;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string unsignedContent;

        /// <summary>
        /// An array field is written as one attachments element per item, in array order, each
        /// holding the escaped ToString of the item; an empty array writes nothing.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 4)]
        public AttachmentDto[] attachments;

        [MessageBodyMember(Namespace = "", Order = 5)]
        public string authSubject;

        [MessageBodyMember(Namespace = "", Order = 6)]
        public string extra;
    }

    /// <summary>
    /// Response wrapper with no body members.
    /// </summary>
    [MessageContract(WrapperName = "addDocumentToRequestResponse", WrapperNamespace = "http://ws.multisign.zp.epuap.gov.pl", IsWrapped = true)]
    public class addDocumentToRequestResponse
    {
    }

    [MessageContract(WrapperName = "getSignedDocument", WrapperNamespace = "http://ws.multisign.zp.epuap.gov.pl", IsWrapped = true)]
    public class getSignedDocumentRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string requestUrl;

        /// <summary>
        /// As in addDocumentToRequest, this int is always sent, so an unset value appears as
        /// &lt;requestWideId&gt;0&lt;/requestWideId&gt;.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1)]
        public int requestWideId;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string authSubject;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string extra;
    }

    [MessageContract(WrapperName = "getSignedDocumentResponse", WrapperNamespace = "http://ws.multisign.zp.epuap.gov.pl", IsWrapped = true)]
    public class getSignedDocumentResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string getSignedDocumentReturn;
    }

    /// <summary>
    /// Załącznik dokumentu w żądaniu podpisu wielu dokumentów.
    /// </summary>
    public class AttachmentDto
    {
        public string name { get; set; }

        public string content { get; set; }
    }

    /// <summary>
    /// Błąd usługi podpisu wielu dokumentów (SOAP fault).
    /// </summary>
    public class MultiSignWsException
    {
        public string message { get; set; }
    }
}
