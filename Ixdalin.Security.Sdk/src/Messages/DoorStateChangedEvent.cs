/*
 * Event recording one door's mode before and after a change, so the full transition arrives in one
 * message.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class DoorStateChangedEvent : PanelMessageBase
    {
        public int DoorNumber { get; set; }
        public DoorModes PreviousDoorMode { get; set; }
        public DoorModes NewDoorMode { get; set; }

        /// <summary>
        /// The previous mode comes before the new mode in the argument list; swapping them reverses
        /// the transition.
        /// </summary>
        public DoorStateChangedEvent(int sessionId, int doorNumber, DoorModes previousDoorMode, DoorModes newDoorMode)
            : base(sessionId)
        {
            DoorNumber = doorNumber;
            PreviousDoorMode = previousDoorMode;
            NewDoorMode = newDoorMode;
        }
    }
}
