/*
 * Carries only the session id given to its base class; the type itself identifies the command.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.SDK.Messages
{
    public class RefreshUserNamesCommand : PanelMessageBase
    {
        public RefreshUserNamesCommand(int sessionId) : base(sessionId)
        {
        }
    }
}
