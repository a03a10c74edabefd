/*
 * Message contracts for the single-document signing service. The wrapper names and namespaces here
 * become the outer element of the SOAP body built by PZCallerHelper, and every class holds exactly
 * one body member at Order 0. Request classes reach the wire through PZReferences subclasses that
 * supply the action name. Response classes each describe one return element.
 */
using System.ServiceModel;

namespace dorleNor.Common.Library.PZ.Signing
{
    /// <summary>
    /// The single string id is written as an id element, XML-escaped, or omitted when null, which
    /// leaves an empty getSignedDocument wrapper.
    /// </summary>
    [MessageContract(WrapperName = "getSignedDocument", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class getSignedDocumentRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string id;
    }

    [MessageContract(WrapperName = "getSignedDocumentResponse", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class getSignedDocumentResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string getSignedDocumentReturn;
    }

    [MessageContract(WrapperName = "addDocumentToSigningResponse", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class addDocumentToSigningResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string addDocumentToSigningReturn;
    }

    /// <summary>
    /// The document is sent as escaped text, so any XML markup it contains arrives as character
    /// data (&amp; &lt; &gt; " ' become entities) rather than as nested elements.
    /// </summary>
    [MessageContract(WrapperName = "verifySignedDocument", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class verifySignedDocumentRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string document;
    }

    [MessageContract(WrapperName = "verifySignedDocumentResponse", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class verifySignedDocumentResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string verifySignedDocumentReturn;
    }

    [MessageContract(WrapperName = "hasTrustedProfileInstitution", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class hasTrustedProfileInstitutionRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string regon;
    }

    [MessageContract(WrapperName = "hasTrustedProfileInstitutionResponse", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class hasTrustedProfileInstitutionResponse
    {
        /// <summary>
        /// The return is a bool, unlike the string returns of the other calls.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)]
        public bool hasTrustedProfileInstitutionReturn;
    }

    /// <summary>
    /// The person check mirrors the institution check but is keyed by a pesel string instead of a
    /// regon.
    /// </summary>
    [MessageContract(WrapperName = "hasTrustedProfilePerson", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class hasTrustedProfilePersonRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string pesel;
    }

    [MessageContract(WrapperName = "hasTrustedProfilePersonResponse", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    public class hasTrustedProfilePersonResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public bool hasTrustedProfilePersonReturn;
    }

    /// <summary>
    /// Błąd usługi podpisu Profilem Zaufanym (SOAP fault).
    /// </summary>
    public class WSSigningException
    {
        public string message { get; set; }
    }
}
