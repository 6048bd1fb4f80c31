/*
 * Panel message with no data beyond the session id it belongs to.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class ReconnectingEvent : PanelMessageBase
    {
        public ReconnectingEvent(int sessionId) : base(sessionId)
        {
        }
    }
}
