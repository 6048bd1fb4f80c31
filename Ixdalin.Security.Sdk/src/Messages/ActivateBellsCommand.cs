/*
 * A panel message carrying the numbers of the areas whose bells should be activated, stored as
 * given and rendered as a comma-joined list by ToString.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class ActivateBellsCommand : PanelMessageBase
    {
        public List<int> AreaNumbers { get; set; }

        public ActivateBellsCommand(int sessionId, List<int> areaNumbers)
            : base(sessionId)
        {
            AreaNumbers = areaNumbers;
        }

        public override string ToString() => "AreaNumberList: " + string.Join(",", AreaNumbers);
    }
}
