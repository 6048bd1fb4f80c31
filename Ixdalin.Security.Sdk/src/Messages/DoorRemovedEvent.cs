/*
 * Event naming by number a door that has been removed from the panel for this session.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class DoorRemovedEvent : PanelMessageBase
    {
        public DoorRemovedEvent(int sessionId, int doorNumber) : base(sessionId)
        {
            DoorNumber = doorNumber;
        }

        public int DoorNumber { get; set; }
    }
}
