/*
 * Pairs an area number with its arming state and ready-to-arm flag before and after a change;
 * nothing here checks that the two sides differ.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// For passing around AreaArmStateChange messages around.
    /// </summary>
    internal class AreaArmStateChange
    {
        public int AreaNumber { get; set; }
        public AreaArmingStates PreviousAreaArmingState { get; set; }
        public AreaArmingStates NewAreaArmingState { get; set; }
        public bool PreviousIsReadyToArm { get; set; }
        public bool NewIsReadyToArm { get; set; } 
    }
}
