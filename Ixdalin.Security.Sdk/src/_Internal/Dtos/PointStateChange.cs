using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// Represents a change in state of a PIR or equivalent as supplied by the panel
    /// </summary>
    internal class PointStateChange
    {
        /// <summary>
        /// The physical point number
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// the prevoius fault state
        /// </summary>
        public PointFaultStates PreviousPointFaultState { get; set; }

        /// <summary>
        /// the previous point status
        /// </summary>
        public PointStatuses PreviousPointStatus { get; set; }

        /// <summary>
        /// the new fault state
        /// </summary>
        public PointFaultStates NewPointFaultState { get; set; }

        /// <summary>
        /// the new point status
        /// </summary>
        public PointStatuses NewPointStatus { get; set; }

        /// <summary>
        /// Prints each change as old to new, for example "FaultState: Normal -&gt; Faulted".
        /// </summary>
        public override string ToString()
        {
            // Argument order matters: both fault states come before both statuses to match the
            // placeholders.
            return string.Format("Number: {0}, FaultState: {1} -> {2}; Status: {3} => {4}", Number, PreviousPointFaultState, NewPointFaultState, PreviousPointStatus, NewPointStatus);
        }
    }
}
