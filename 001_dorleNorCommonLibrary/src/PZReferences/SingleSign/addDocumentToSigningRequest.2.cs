using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;

namespace dorleNor.Common.Library.PZReferences.SingleSign
{
    public class AddDocumentToSigningRequest : Library.PZ.Signing.addDocumentToSigningRequest, IPZReference
    {
        public string GetActionName()
        {
            return "addDocumentToSigning";
        }
    }
}

namespace dorleNor.Common.Library.PZ.Signing
{
    [MessageContract(WrapperName = "addDocumentToSigning", WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class addDocumentToSigningRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string doc;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string successURL;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string failureURL;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string additionalInfo;

        public addDocumentToSigningRequest()
        {
        }

        public addDocumentToSigningRequest(string doc, string successURL, string failureURL, string additionalInfo)
        {
            this.doc = doc;
            this.successURL = successURL;
            this.failureURL = failureURL;
            this.additionalInfo = additionalInfo;
        }
    }
}
