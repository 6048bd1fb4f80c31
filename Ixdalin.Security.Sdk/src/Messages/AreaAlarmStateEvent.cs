/*
 * Event recording an area's alarm list before and after a change, so the two lists can be compared
 * to see which alarms appeared or cleared.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class AreaAlarmStateEvent : PanelMessageBase
    {
        public int AreaNumber { get; set; }
        public List<Alarm> PreviousAlarmList { get; set; }
        public List<Alarm> NewAlarmList { get; set; }

        /// <summary>
        /// Both lists are stored by reference as passed.
        /// </summary>
        public AreaAlarmStateEvent(int sessionId, int areaNumber,
            List<Alarm> previousAlarmList, List<Alarm> newAlarmList) : base(sessionId)
        {
            AreaNumber = areaNumber;
            PreviousAlarmList = previousAlarmList;
            NewAlarmList = newAlarmList;
        }
    }
}
