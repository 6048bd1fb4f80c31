/*
 * Panel message describing a point's transition, holding both the previous and the new fault state
 * and status. Keeping both pairs lets a receiver see what changed without storing the earlier
 * state itself.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class PointStateChangedEvent : PanelMessageBase
    {
        public int PointNumber { set; get; }
        public PointFaultStates PreviousPointFaultState { set; get; }
        public PointStatuses PreviousPointStatus { set; get; }
        public PointFaultStates NewPointFaultState { set; get; }
        public PointStatuses NewPointStatus { set; get; }

        /// <summary>
        /// Parameter order is previous fault state, previous status, new fault state, new status.
        /// Swapping the two pairs would reverse the reported transition.
        /// </summary>
        public PointStateChangedEvent(
            int sessionId,
            int pointNumber,
            PointFaultStates previousPointFaultState,
            PointStatuses previousPointStatus,
            PointFaultStates newPointFaultState,
            PointStatuses newPointStatus) : base(sessionId)
        {
            PointNumber = pointNumber;
            PreviousPointFaultState = previousPointFaultState;
            PreviousPointStatus = previousPointStatus;
            NewPointFaultState = newPointFaultState;
            NewPointStatus = newPointStatus;
        }

        /// <summary>
        /// For point 5 the result reads "Number: 5, FaultState: old -&gt; new, Status: old =&gt;
        /// new", with enum names filled in. Fault states are joined by -&gt; and statuses by =&gt;.
        /// </summary>
        public override string ToString()
        {
            return $"Number: {PointNumber}, FaultState: {PreviousPointFaultState} -> {NewPointFaultState}, " +
                   $"Status: {PreviousPointStatus} => {NewPointStatus}";
        }
    }
}
