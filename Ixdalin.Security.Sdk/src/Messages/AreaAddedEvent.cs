/*
 * Event describing an area newly added to the panel, with its starting arm state, ready-to-arm
 * flag and current alarm list.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class AreaAddedEvent : PanelMessageBase
    {
        public int AreaNumber { get; set; }
        public List<Alarm> NewAlarmList { get; set; }
        public AreaArmingStates NewAreaArmState { get; set; }
        public bool NewReadyToArm { get; set; }


        /// <summary>
        /// The parameter order differs from the property order: arm state and ready flag come
        /// before the alarm list.
        /// </summary>
        public AreaAddedEvent(int sessionId, int areaNumber, AreaArmingStates newAreaArmState,
            bool newReadyToArm, List<Alarm> newAlarmList) : base(sessionId)
        {
            AreaNumber = areaNumber;
            NewAreaArmState = newAreaArmState;
            NewReadyToArm = newReadyToArm;
            NewAlarmList = newAlarmList;
        }
    }
}
