/*
 * Session message with no payload of its own; it carries only the session id.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    internal class ConnectingSessionWhisper : PanelMessageBase
    {
        public ConnectingSessionWhisper(int sessionId)
            : base(sessionId)
        {
        }
    }
}
