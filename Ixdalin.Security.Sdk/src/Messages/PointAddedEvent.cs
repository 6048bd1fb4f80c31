/*
 * Panel message announcing a point by number together with its fault state and status at that
 * moment. All three values come from the constructor, in that order.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Messages
{
    public class PointAddedEvent : PanelMessageBase
    {
        public PointAddedEvent(int sessionId, int pointNumber, PointFaultStates pointFaultState, PointStatuses pointStatus) : base(sessionId)
        {
            PointNumber = pointNumber;
            PointFaultState = pointFaultState;
            PointStatus = pointStatus;
        }

        public int PointNumber { get; set; }
        public PointFaultStates PointFaultState { get; set; }
        public PointStatuses PointStatus { get; set; }
    }
}
