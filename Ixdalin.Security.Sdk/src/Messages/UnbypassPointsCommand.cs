/*
 * Panel command listing point numbers for a session. ToString joins them with commas: points 3 and
 * 9 give "PointNumberList: 3,9".
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Messages
{
    public class UnbypassPointsCommand : PanelMessageBase
    {
        public UnbypassPointsCommand(int sessionId, List<int> pointNumbers): base (sessionId)
        {
            PointNumbers = pointNumbers;
        }

        public List<int> PointNumbers { get; set; }

        public override string ToString()
        {
            return $"PointNumberList: {string.Join(",", PointNumbers)}";
        }
    }
}
