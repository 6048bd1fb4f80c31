/*
 * Panel message recording that a session closed, with the SessionClosedReasons value given at
 * construction.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Messages
{
    public class SessionClosedEvent : PanelMessageBase
    {
        public SessionClosedEvent(int sessionId, SessionClosedReasons sessionClosedReason) : base(sessionId)
        {
            SessionClosedReason = sessionClosedReason;
        }

        public SessionClosedReasons SessionClosedReason { get; set; }
    }
}
