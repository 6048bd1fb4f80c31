using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk.Dtos
{
    /// <summary>
    /// This internal usage class is used as a wrapper for multiple changed areas since an area change
    /// notification can have multiple changes within it.
    /// </summary>
    internal class AreaStatesChangeset
    {
        /// <summary>
        /// All four lists start empty, so callers can add to any of them without a null check.
        /// </summary>
        public AreaStatesChangeset()
        {
            RemovedAreaNumbers = new List<int>();
            NewAreas = new List<AreaState>();
            ChangedAlarmStates = new List<AreaAlarmStateChange>();
            ChangedArmStates = new List<AreaArmStateChange>();
        }

        public List<int> RemovedAreaNumbers { get; set; }
        public List<AreaState> NewAreas { get; set; }
        public List<AreaArmStateChange> ChangedArmStates { get; set; }
        public List<AreaAlarmStateChange> ChangedAlarmStates { get; set; }
    }
}
