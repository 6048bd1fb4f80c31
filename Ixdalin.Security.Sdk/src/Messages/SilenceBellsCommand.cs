/*
 * Panel command naming the areas to act on. ToString joins the numbers with commas, so areas 4 and
 * 7 give "AreaNumberList: 4,7".
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Messages
{
    public class SilenceBellsCommand : PanelMessageBase
    {
        public SilenceBellsCommand(int sessionId, List<int> areaNumbers): base(sessionId)
        {
            AreaNumbers = areaNumbers;
        }

        public List<int> AreaNumbers { get; set; }

        public override string ToString()
        {
            return $"AreaNumberList: {string.Join(",", AreaNumbers)}";
        }
    }
}
