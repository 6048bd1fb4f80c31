/*
 * Session message with no fields of its own beyond the base session id.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    internal class UserDisconnectedWhisper : PanelMessageBase
    {
        public UserDisconnectedWhisper(int sessionId)
            : base(sessionId)
        {
        }
    }
}
