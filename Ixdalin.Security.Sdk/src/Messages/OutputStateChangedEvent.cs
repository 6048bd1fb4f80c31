/*
 * Panel message reporting an output's number and whether it is on, tagged with the session id it
 * belongs to.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class OutputStateChangedEvent : PanelMessageBase
    {
        public OutputStateChangedEvent(int sessionId, int outputNumber, bool isOn): base(sessionId)
        {
            OutputNumber = outputNumber;
            IsOn = isOn;
        }

        public int OutputNumber { get; set; }
        public bool IsOn { set; get; }
    }
}
