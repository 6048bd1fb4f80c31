/*
 * Command with no payload beyond the session id, requesting the panel's current time.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class GetPanelTimeCommand : PanelMessageBase
    {
        public GetPanelTimeCommand(int sessionId)
            : base(sessionId)
        {
        }
    }
}
