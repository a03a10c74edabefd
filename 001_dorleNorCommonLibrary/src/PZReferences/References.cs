/*
 * Binds each message contract to its SOAP action name via IPZReference. PZCallerHelper passes
 * GetActionName to EnvelopeHelper.Send and builds the body from the inherited contract fields.
 */
namespace dorleNor.Common.Library.PZReferences.SingleSign
{
    public class GetSignedDocumentRequest : PZ.Signing.getSignedDocumentRequest, IPZReference
    {
        public string GetActionName()
        {
            return "getSignedDocument";
        }
    }
}

namespace dorleNor.Common.Library.PZReferences.Verify
{
    public class VerifySignedDocumentRequest : PZ.Signing.verifySignedDocumentRequest, IPZReference
    {
        public string GetActionName()
        {
            return "verifySignedDocument";
        }
    }
}

namespace dorleNor.Common.Library.PZReferences.MultiSign
{
    public class InitRequest : PZ.Multisign.initRequestRequest, IPZReference
    {
        public string GetActionName()
        {
            return "initRequest";
        }
    }

    public class AddDocumentToRequest : PZ.Multisign.addDocumentToRequestRequest, IPZReference
    {
        public string GetActionName()
        {
            return "addDocumentToRequest";
        }
    }

    /// <summary>
    /// Shares the action name getSignedDocument with the single-sign request, but its inherited
    /// contract differs in wrapper namespace and fields, so the two are not interchangeable.
    /// </summary>
    public class GetSignedDocument : PZ.Multisign.getSignedDocumentRequest, IPZReference
    {
        public string GetActionName()
        {
            return "getSignedDocument";
        }
    }
}
