/*
 * Command carrying a list of area numbers, one area command to apply to all of them and a
 * TryForceIfFails flag; unlike most messages here it derives from TrackableBase.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Messages;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class ArmAreasCommand : TrackableBase
    {
        public List<int> AreaNumbers { get; set; }
        public AreaCommands AreaCommand { get; set; }
        public bool TryForceIfFails { get; set; }

        public ArmAreasCommand(int sessionId, List<int> areaNumbers, AreaCommands areaCommand, bool tryForceIfFails)
            : base(sessionId)
        {
            AreaNumbers = areaNumbers;
            AreaCommand = areaCommand;
            TryForceIfFails = tryForceIfFails;
        }

        /// <summary>
        /// For areas 1 and 3 the text begins "AreaList: 1,3", followed by the area command and the
        /// force flag.
        /// </summary>
        public override string ToString()
            => $"AreaList: {string.Join(",", AreaNumbers)}, AreaCommand: {AreaCommand}, TryForceIfFails: {TryForceIfFails}";
    }
}
