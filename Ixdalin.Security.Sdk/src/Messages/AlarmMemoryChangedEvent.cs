/*
 * Event carrying an alarm type and the list of alarm-memory details reported for it, both stored
 * as passed to the constructor.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class AlarmMemoryChangedEvent : PanelMessageBase
    {
        public AlarmTypes AlarmType { get; set; }
        public List<AlarmMemoryDetail> AlarmEventDetails { get; set; }

        public AlarmMemoryChangedEvent(int sessionId, AlarmTypes alarmType, List<AlarmMemoryDetail> alarmEventDetails)
            : base(sessionId)
        {
            AlarmType = alarmType;
            AlarmEventDetails = alarmEventDetails;
        }

        /// <summary>
        /// Reports only the count of details, not their contents, so the list must be non-null when
        /// this is called.
        /// </summary>
        public override string ToString()
            => $"AlarmType: {AlarmType}, AlarmEventDetails: {AlarmEventDetails.Count}";
    }
}
