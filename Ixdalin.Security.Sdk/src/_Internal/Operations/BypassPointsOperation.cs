/*
 * Data holder with one settable list of point numbers and no behaviour.
 */
namespace Ixdalin.Security.Sdk._Internal.Operations
{
    using System.Collections.Generic;

    internal class BypassPointsOperation
    {
        public List<int> PointNumbers { get; set; }
    }
}
