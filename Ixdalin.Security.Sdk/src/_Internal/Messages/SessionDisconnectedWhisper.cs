/*
 * Payload-free session message; the constructor just forwards the session id.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    internal class SessionDisconnectedWhisper : PanelMessageBase
    {
        public SessionDisconnectedWhisper(int sessionId)
            : base(sessionId)
        {
        }
    }
}
