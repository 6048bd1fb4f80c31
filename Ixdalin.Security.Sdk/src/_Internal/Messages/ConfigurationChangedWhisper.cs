/*
 * Session message that adds nothing to PanelMessageBase beyond passing the session id up.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    internal class ConfigurationChangedWhisper : PanelMessageBase
    {
        public ConfigurationChangedWhisper(int sessionId)
            : base(sessionId)
        {
        }
    }
}
