/*
 * Payload-free message that passes only the session id to PanelMessageBase.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    internal class DisconnectSessionWhisper : PanelMessageBase
    {
        public DisconnectSessionWhisper(int sessionId)
            : base(sessionId)
        {
        }
    }
}
