/*
 * Event reporting a door newly added to the panel together with the mode it starts in, both set by
 * the constructor.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class DoorAddedEvent : PanelMessageBase
    {
        public DoorAddedEvent(int sessionId, int doorNumber, DoorModes doorMode) : base(sessionId)
        {
            DoorNumber = doorNumber;
            DoorMode = doorMode;
        }

        public int DoorNumber { get; set; }
        public DoorModes DoorMode { get; set; }
    }
}
