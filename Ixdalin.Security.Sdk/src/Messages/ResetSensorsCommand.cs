/*
 * Panel command listing area numbers for a session. ToString joins them with commas: areas 1, 2
 * and 3 give "AreaNumberList: 1,2,3".
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Messages
{
    public class ResetSensorsCommand : PanelMessageBase
    {
        public ResetSensorsCommand(int sessionId, List<int> areaNumbers): base (sessionId)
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
