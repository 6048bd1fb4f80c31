/*
 * Carries only the session id given to its base class; the type itself identifies the command.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.SDK.Messages
{
    public class RefreshDoorTextCommand : PanelMessageBase
    {
        public RefreshDoorTextCommand(int sessionId) : base(sessionId)
        {
        }
    }
}
