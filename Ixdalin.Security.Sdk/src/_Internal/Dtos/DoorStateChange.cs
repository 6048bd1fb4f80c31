using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// Represents a change in state of a Door as supplied by the panel
    /// </summary>
    internal class DoorStateChange
    {
        /// <summary>
        /// Physical door number
        /// </summary>
        public int DoorNumber { get; set; }

        /// <summary>
        /// the prevoius door state
        /// </summary>
        public DoorModes PreviousDoorState { get; set; }

        /// <summary>
        /// the new door state
        /// </summary>
        public DoorModes NewDoorState { get; set; }
    }
}
