/*
 * Event reporting a change in battery state as a previous and a new value, so both sides of the
 * transition arrive in one message; the constructor sets both, and they stay settable afterwards.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    /// <summary>
    ///     A message indicating Battery states.
    /// </summary>
    public class BatteryStateChangedEvent : PanelMessageBase
    {
        /// <summary>
        ///     Indicates states of the battery.
        /// </summary>
        public BatteryStateChangedEvent(int sessionId, BatteryStates previousBatteryState, BatteryStates newBatteryState)
            : base(sessionId)
        {
            PreviousBatteryState = previousBatteryState;
            NewBatteryState = newBatteryState;
        }

        public BatteryStates PreviousBatteryState { get; set; }
        public BatteryStates NewBatteryState { get; set; }
    }
}
