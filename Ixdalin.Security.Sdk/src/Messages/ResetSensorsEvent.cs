/*
 * Panel message listing area numbers for a session. ToString joins them with commas, so an empty
 * list prints "AreaNumberList: " with nothing after.
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Messages
{
    public class ResetSensorsEvent : PanelMessageBase
    {
        public ResetSensorsEvent(int sessionId, List<int> areaNumbers): base (sessionId)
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
