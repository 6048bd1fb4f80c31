/*
 * Panel message naming a deleted user number. The number is get-only, fixed at construction.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class PanelUserDeletedEvent : PanelMessageBase
    {
        public int UserNumber { get; }
        public PanelUserDeletedEvent(int sessionId, int panelUserNumber) : base(sessionId)
        {
            UserNumber = panelUserNumber;
        }
    }
}
