/*
 * Panel message carrying a session id for the base class plus a new outstanding-requests
 * threshold, stored as given.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.SDK.Messages
{
    public class OutstandingRequestsThresholdChangedEvent : PanelMessageBase
    {
        public int Threshold { get; }

        public OutstandingRequestsThresholdChangedEvent(int sessionId, int threshold) : base(sessionId)
        {
            Threshold = threshold;
        }
    }
}
