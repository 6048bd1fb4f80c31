/*
 * Carries one alarm in an area: its alarm type, the kind of item it concerns and that item's
 * number, all set by the constructor and still writable afterwards.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class AreaAlarm
    {
        public AreaAlarm(int areaNumber, AlarmTypes alarmType, AlarmEventDetailTypes itemType, int itemNumber)
        {
            AreaNumber = areaNumber;
            AlarmType = alarmType;
            ItemType = itemType;
            ItemNumber = itemNumber;
        }

        public int AreaNumber { get; set; }
        public AlarmTypes AlarmType { get; set; }
        public AlarmEventDetailTypes ItemType { get; set; }
        public int ItemNumber { get; set; }

        public override string ToString()
        {
            // With area 3 and item 12 this reads "AreaNumber: 3, X at Y 12", where X is the alarm
            // type and Y the item type.
            return string.Format("{0}: {1}, {2} at {3} {4}", nameof(AreaNumber), AreaNumber, AlarmType, ItemType, ItemNumber);
        }
    }
}
