/*
 * Holds an area's arming state, alarm types and alarm bit mask as read from the panel. The alarm
 * list starts empty, and the mask stays 0 until it is set.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// Basic DTO for area state changes read from the panel
    /// </summary>
    internal class PanelAreaState
    {
        public PanelAreaState ( int areaNumber, AreaArmingStates areaArmingState )
        {
            AreaNumber = areaNumber;
            AreaArmingState = areaArmingState;
            Alarms = new List<AlarmTypes>();
        }

        public int AreaNumber { get; set; }
        public AreaArmingStates AreaArmingState { get; set; }
        public List<AlarmTypes> Alarms { get; set; }
        public ushort AlarmMask { get; set; }

        /// <summary>
        /// Prints the number, arming state and mask but not the Alarms list.
        /// </summary>
        public override string ToString ()
        {
            return string.Format ( "AreaNumber: {0}, AreaArmingState: {1}, AlarmMask: {2}",
                AreaNumber, AreaArmingState, AlarmMask );
        }
    }
}
