/*
 * Event naming by number an output that has been removed from the panel for this session.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class OutputRemovedEvent : PanelMessageBase
    {
        public OutputRemovedEvent(int sessionId, int outputNumber) : base(sessionId)
        {
            OutputNumber = outputNumber;
        }

        public int OutputNumber { get; set; }
    }
}
