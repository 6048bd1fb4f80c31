/*
 * Describes door differences: removed door numbers, new doors as full DoorState values, and
 * changes as DoorStateChange entries. All three lists start empty in the constructor.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk.Dtos
{
    internal class DoorStatesChangeset
    {
        public DoorStatesChangeset()
        {
            RemovedDoorNumbers = new List<int>();
            NewDoors = new List<DoorState>();
            ChangedDoorStates = new List<DoorStateChange>();
        }

        public List<int> RemovedDoorNumbers { get; set; }
        public List<DoorState> NewDoors { get; set; }
        public List<DoorStateChange> ChangedDoorStates { get; set; }
    }
}
