using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <summary>
    /// Input for counting points per area; nothing here initialises the two lists, so the caller
    /// sets both.
    /// </summary>
    internal class PointsInAreaFunction : IFunction<PointsInAreasReply>
    {
        public List<int> ConfiguredAreaNumbers { get; set; }
        public List<int> ConfiguredPointNumbers { get; set; }
    }
}
