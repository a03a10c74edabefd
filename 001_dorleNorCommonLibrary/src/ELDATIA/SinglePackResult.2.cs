/*
 * Holds a pack's State, StateReason, NHRN and an optional IntermarketFlag alongside BasicResult's
 * inherited fields.
 */
namespace dorleNor.Common.Library.ELDATIA
{
    public class SinglePackResult : BasicResult
    {
        public SinglePackResult()
        {

        }
        public string State { get; set; }

        public string StateReason { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from false.
        /// </summary>
        public bool? IntermarketFlag { get; set; }

        public string NHRN { get; set; }
    }
}
