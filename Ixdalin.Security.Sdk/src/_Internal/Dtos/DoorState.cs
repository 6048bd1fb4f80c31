/*
 * Holds one door's number and mode.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// Simple DTO containing panel supplied door state data
    /// </summary>
    internal class DoorState
    {
        /// <summary>
        /// A door given only a number starts in DoorModes.Inactive.
        /// </summary>
        public DoorState (int doorNumber)
            : this ( doorNumber, DoorModes.Inactive )
        {}

        public DoorState (int doorNumber, DoorModes doorMode)
        {
            DoorNumber = doorNumber;
            DoorMode = doorMode;
        }

        public int DoorNumber { get; set; }
        public DoorModes DoorMode { get; set; }
    }
}
