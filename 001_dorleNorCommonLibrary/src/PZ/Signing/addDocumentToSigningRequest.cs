using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml.Serialization;

namespace dorleNor.Common.Library.PZ.Signing
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ServiceModel.MessageContractAttribute(WrapperName = "addDocumentToSigning",
				WrapperNamespace = "http://signing.ws.comarch.gov", IsWrapped = true)]
	public partial class addDocumentToSigningRequest
	{
		[System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 0)]
		public string doc;

		[System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 1)]
		public string successURL;

		[System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 2)]
		public string failureURL;

		[System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 3)]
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
