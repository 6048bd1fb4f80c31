/*
 * Event reporting a change in the event log's state, carrying the previous and new state values
 * set by the constructor.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class EventLogStateChangedEvent : PanelMessageBase
    {
        public EventLogStateChangedEvent(int sessionId, EventLogStates previousEventLogState,
            EventLogStates newEventLogState) : base(sessionId)
        {
            PreviousEventLogState = previousEventLogState;
            NewEventLogState = newEventLogState;
        }

        /// <summary>
        /// Both properties stay settable after construction.
        /// </summary>
        public EventLogStates PreviousEventLogState { get; set; }
        public EventLogStates NewEventLogState { get; set; }
    }
}
