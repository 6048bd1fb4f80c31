/*
 * Panel message wrapping one user summary. The summary is set once in the constructor and is
 * read-only afterward.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class PanelUserUpdatedEvent : PanelMessageBase
    {
        public Dtos.PanelUserSummary PanelUserSummary { get;}

        public PanelUserUpdatedEvent(int sessionId, global::Ixdalin.Security.Sdk.Dtos.PanelUserSummary panelUserSummary) : base(sessionId)
        {
            PanelUserSummary = panelUserSummary;
        }
    }
}
