/*
 * Panel message holding a list of user summaries. The list reference is fixed at construction and
 * is not copied, so changes to that list still show here.
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Messages
{
    public class PanelUsersAddedEvent : PanelMessageBase
    {
        public List<Dtos.PanelUserSummary> UserSummaries { get; }

        public PanelUsersAddedEvent(int sessionId, List<global::Ixdalin.Security.Sdk.Dtos.PanelUserSummary> userSummaries) : base(sessionId)
        {
            UserSummaries = userSummaries;
        }
    }
}
