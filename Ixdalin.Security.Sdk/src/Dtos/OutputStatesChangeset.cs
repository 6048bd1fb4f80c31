/*
 * Describes output differences: removed output numbers, new outputs as full OutputState values,
 * and changes as OutputStateChange entries. All three lists start empty in the constructor.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk.Dtos
{
    internal class OutputStatesChangeset
    {
        public OutputStatesChangeset()
        {
            RemovedOutputNumbers = new List<int>();
            NewOutputs = new List<OutputState>();
            ChangedOutputStates = new List<OutputStateChange>();
        }

        public List<int> RemovedOutputNumbers { get; set; }
        public List<OutputState> NewOutputs { get; set; }
        public List<OutputStateChange> ChangedOutputStates { get; set; }
    }
}
