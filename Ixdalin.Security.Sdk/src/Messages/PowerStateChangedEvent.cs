/*
 * Panel message reporting a power state transition for a session. The constructor takes the
 * previous state first and then the new state.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Messages
{
    public class PowerStateChangedEvent : PanelMessageBase
    {

        public PowerStateChangedEvent(int sessionId, PowerStates previousPowerState, PowerStates newPowerState) : base(sessionId)
        {
            PreviousPowerState = previousPowerState;
            NewPowerState = newPowerState;
        }

        public PowerStates PreviousPowerState { set; get; }
        public PowerStates NewPowerState { set; get; }
    }
}
