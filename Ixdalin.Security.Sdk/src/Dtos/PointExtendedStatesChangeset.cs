/*
 * Same shape as the point changeset: removed point numbers, new PointState entries and
 * PointStateChange entries, all starting empty, but kept as a distinct type.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk.Dtos
{
    internal class PointExtendedStatesChangeset
    {
        public PointExtendedStatesChangeset()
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
