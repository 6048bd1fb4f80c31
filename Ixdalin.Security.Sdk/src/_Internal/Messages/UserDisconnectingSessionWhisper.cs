/*
 * Marker message for a session; it holds nothing but the session id from PanelMessageBase.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    internal class UserDisconnectingSessionWhisper : PanelMessageBase
    {
        public UserDisconnectingSessionWhisper(int sessionId)
            : base(sessionId)
        {
        }
    }
}
