/*
 * Event naming only the number of an area removed from the panel, tied to the session that
 * reported it.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class AreaRemovedEvent : PanelMessageBase
    {
        public int AreaNumber { get; set; }

        public AreaRemovedEvent(int sessionId, int areaNumber) : base(sessionId)
        {
            AreaNumber = areaNumber;
        }
    }
}
