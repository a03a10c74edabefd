/*
 * Adds the IPZReference action name "addDocumentToSigning" to the generated request message class.
 */
using dorleNor.Common.Library.PZ.Signing;

namespace dorleNor.Common.Library.PZReferences.SingleSign
{
	public class AddDocumentToSigningRequest : addDocumentToSigningRequest, IPZReference
	{
		public string GetActionName()
		{
			return "addDocumentToSigning";
		}
	}
}
