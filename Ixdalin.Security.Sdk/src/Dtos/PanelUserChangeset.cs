/*
 * Records panel user differences: removed user numbers, new user summaries, and a list named
 * UpdatedUserNames, each entry carrying a number and a name. All three lists start empty.
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Dtos
{
    internal class PanelUserChangeset
    {
        public PanelUserChangeset()
        {
            RemovedPanelUserNumbers = new List<int>();
            NewPanelUserSummaries = new List<PanelUserSummary>();
            UpdatedUserNames = new List<PanelUserSummary>();
        }

        public List<int> RemovedPanelUserNumbers { get; set; }
        public List<PanelUserSummary> NewPanelUserSummaries { get; set; }
        public List<PanelUserSummary> UpdatedUserNames { get; set; }
    }
}
