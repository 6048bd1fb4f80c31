using System.Collections.Generic;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    /// <summary>
    ///     A command telling the panel to bypass the points in the passed list.
    /// </summary>
    public class BypassPointsCommand : PanelMessageBase
    {
        /// <summary>
        /// Point numbers to bypass. ToString throws if the list is null.
        /// </summary>
        public List<int> PointNumbers { get; set; }

        public BypassPointsCommand(int sessionId, List<int> pointNumbers) : base(sessionId)
        {
            PointNumbers = pointNumbers;
        }

        public override string ToString() => "PointNumberList: " + string.Join(",", PointNumbers);
    }
}
