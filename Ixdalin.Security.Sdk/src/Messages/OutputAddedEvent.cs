/*
 * Event reporting an output newly added to the panel, with its number and whether it is currently
 * on.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class OutputAddedEvent : PanelMessageBase
    {
        public int OutputNumber { get; set; }
        public bool IsOn { get; set; }

        public OutputAddedEvent(int sessionId, int outputNumber, bool isOn) : base(sessionId)
        {
            OutputNumber = outputNumber;
            IsOn = isOn;
        }
    }
}
