// Stand-in for a panel (a device), used by tests and the example: the subscription commands, the
// alarm memory query, and the panel-initiated event frames (PIE) the panel sends by itself.
//
// PIE frame: 02 lenHi lenLo, then groups; a group is the PIE type, the number of entries, then
// the entries (area on/off and point state: number (2) and state; alarm memory: alarm type and
// the number of alarms of that type (2)).
using System.Linq;

namespace Ixdalin.StandIns
{
    public partial class PanelProtocol
    {
        public const byte Event = 0x02;

        /// <summary>
        /// The connection whose frame is being answered (set while answering under the lock).
        /// </summary>
        private PanelLink _link;

        partial void AddEventCommands()
        {
            _standardCommands[0x5F] = SetSubscriptions;
            _standardCommands[0xC6] = data => new[] { Data }.Concat(_link?.Subscriptions ?? new byte[0]).ToArray();
            _standardCommands[0x23] = AlarmMemoryDetail;
        }

        /// <summary>
        /// Answers a frame of the connection, so that the subscriptions it sends are kept for it.
        /// </summary>
        public byte[] Answer(byte[] frame, PanelLink link)
        {
            lock (State)
            {
                _link = link;
                try
                {
                    return Answer(frame);
                }
                finally
                {
                    _link = null;
                }
            }
        }

        /// <summary>
        /// 01 len 5F format configuration...: one flag byte per kind of event (see
        /// PanelState.ArmingKind and the others); kept for the connection. 01 02 C6 format answers
        /// them back.
        /// </summary>
        private byte[] SetSubscriptions(byte[] data)
        {
            if (data.Length < 2)
            {
                return NakBody(InvalidLengthSize);
            }

            if (_link != null)
            {
                _link.Subscriptions = data.Skip(1).ToArray();
            }

            return new[] { Ack };
        }

        /// <summary>
        /// 01 02 23 alarmType, or 01 06 23 alarmType areaHi areaLo itemHi itemLo to go on after
        /// that area and item: per alarm of the type, area (2), item type, item (2), in area and
        /// item order; at most eleven, the eleventh telling that more follow.
        /// </summary>
        private byte[] AlarmMemoryDetail(byte[] data)
        {
            if (data.Length != 1 && data.Length != 5)
            {
                return NakBody(InvalidLengthSize);
            }

            var area = data.Length == 5 ? data[1] * 256 + data[2] : 0;
            var item = data.Length == 5 ? data[3] * 256 + data[4] : 0;
            var alarms = State.AlarmMemory.Where(a => a.AlarmType == data[0])
                .OrderBy(a => a.Area).ThenBy(a => a.Item)
                .Where(a => a.Area > area || a.Area == area && a.Item > item)
                .Take(11);
            return new[] { Data }.Concat(alarms.SelectMany(a => new[]
            {
                (byte)(a.Area / 256), (byte)(a.Area % 256), a.ItemType, (byte)(a.Item / 256), (byte)(a.Item % 256)
            })).ToArray();
        }

        /// <summary>
        /// A PIE frame of one group holding the entries.
        /// </summary>
        public static byte[] EventFrame(byte pieType, params byte[][] entries)
        {
            var body = new[] { pieType, (byte)entries.Length }.Concat(entries.SelectMany(e => e)).ToArray();
            return new[] { Event, (byte)(body.Length / 256), (byte)(body.Length % 256) }.Concat(body).ToArray();
        }
    }
}
