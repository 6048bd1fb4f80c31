/*
 * Describes point differences: removed point numbers, new points as full PointState values, and
 * changes as PointStateChange entries. All three lists start empty in the constructor.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk.Dtos
{
    internal class PointStatesChangeset
    {
        public PointStatesChangeset()
        {
            RemovedPointNumbers = new List<int>();
            NewPoints = new List<PointState>();
            ChangedPointStates = new List<PointStateChange>();
        }

        public List<int> RemovedPointNumbers { get; set; }
        public List<PointState> NewPoints { get; set; }
        public List<PointStateChange> ChangedPointStates { get; set; }
    }
}
