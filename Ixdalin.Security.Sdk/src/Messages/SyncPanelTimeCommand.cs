/*
 * Panel command with no data beyond its session id.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class SyncPanelTimeCommand : PanelMessageBase
    {
        public SyncPanelTimeCommand(int sessionId) : base(sessionId)
        {
        }
    }
}
