/*
 * Plain data holder for one alarm: its alarm type, the kind of item involved and that item's
 * number. ToString prints all three as name-value pairs.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class Alarm
    {
        public AlarmTypes AlarmType { set; get; }
        public AlarmEventDetailTypes ItemType { set; get; }

        public int ItemNumber { get; set; }


        public override string ToString()
        {
            return $"{nameof(AlarmType)}: {AlarmType}, {nameof(ItemType)}: {ItemType}, {nameof(ItemNumber)}: {ItemNumber}";
        }
    }
}
