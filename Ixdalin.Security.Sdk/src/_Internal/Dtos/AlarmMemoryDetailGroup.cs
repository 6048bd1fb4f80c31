/*
 * Holds a list of alarm memory details and a flag; the constructor starts with an empty list and
 * the flag false, so the list is never null at first.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class AlarmMemoryDetailGroup
    {
 
        public AlarmMemoryDetailGroup()
        {
            AlarmMemoryDetails = new List<AlarmMemoryDetail>();
            AdditionalItems = false;
        }

        public bool AdditionalItems { get; set; }
        public List<AlarmMemoryDetail> AlarmMemoryDetails { get; set; }
    }
}
