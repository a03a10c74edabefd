/*
 * Adds a pack state, its reason, an optional intermarket flag and NHRN to BasicResult.
 */
namespace dorleNor.Common.Library.ELDATIA
{
	public class SinglePackResult : BasicResult
	{
		public string State { get; set; }

		public string StateReason { get; set; }

		public bool? IntermarketFlag { get; set; }

		public string NHRN { get; set; }
	}
}
