// Stand-in for a panel (a device), used by tests and the example: the status, text, text-CRC and
// authority-level queries the session's monitors and refreshes send. Each is answered from the
// in-memory panel, so a change a test makes there is seen by the next query; a door, camera,
// area or output number the panel doesn't have is refused with DataOutOfRange.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixdalin.StandIns
{
    public partial class PanelProtocol
    {
        /// <summary>
        /// How many entity numbers share one text CRC: group i covers numbers i*16+1 to (i+1)*16.
        /// </summary>
        private const int TextCrcGranularity = 16;

        partial void AddMonitorCommands()
        {
            _standardCommands[0x20] = data => PanelStatus();
            _standardCommands[0x29] = AreaTextOrCrcs;
            _standardCommands[0x2C] = DoorStates;
            // 2E door language: the door's text.
            _standardCommands[0x2E] = data => EntityText(State.Doors.FirstOrDefault(x => x.Number == data[0])?.Text);
            // 31: a bitmap of the outputs that are on, output n at bit n-1.
            _standardCommands[0x31] = data => new[] { Data }.Concat(Bits(State.OutputsOn.Select(n => n - 1))).ToArray();
            _standardCommands[0x33] = OutputTextOrCrcs;
            // 37: a bitmap of the faulted points, point n at bit n-1.
            _standardCommands[0x37] = data => new[] { Data }.Concat(Bits(State.FaultedPoints.Select(n => n - 1))).ToArray();
            // 39: the bypassed point numbers, two bytes each, big-endian.
            _standardCommands[0x39] = data => new[] { Data }
                .Concat(State.BypassedPoints.OrderBy(n => n).SelectMany(n => new[] { (byte)(n / 256), (byte)(n % 256) })).ToArray();
            // 44 level: the level's 11 permission bytes.
            _standardCommands[0x44] = data => new[] { Data }.Concat(State.AuthorityLevelMaps.GetValueOrDefault(data[0], new byte[11])).ToArray();
            // 54 camera 00: the camera's name.
            _standardCommands[0x54] = data => EntityText(State.Cameras.FirstOrDefault(x => x.Number == data[0])?.Text);
            _standardCommands[0x55] = CameraLiveData;
        }

        /// <summary>
        /// 01 01 20: firmware version (3), product, service flags, event-log flags (0x80 over
        /// threshold, 0x40 overflow), phone flags (0x20 AC failed, 0x10 battery missing, 0x08
        /// battery low).
        /// </summary>
        private byte[] PanelStatus()
        {
            var eventLog = (State.EventLogOverThreshold ? 0x80 : 0) | (State.EventLogOverflow ? 0x40 : 0);
            var phone = (State.AcFailed ? 0x20 : 0) | (State.BatteryMissing ? 0x10 : 0) | (State.BatteryLow ? 0x08 : 0);
            var firmware = State.FirmwareVersion;
            return new[] { Data, (byte)firmware.Major, (byte)firmware.Minor, (byte)firmware.Build, (byte)State.Product, (byte)0, (byte)eventLog, (byte)phone };
        }

        /// <summary>
        /// 01 04 29 areaHi areaLo language: the area's text. 01 05 29 00 00 language 03: the
        /// granularity (2), then per group of area numbers the CRC (2) of their texts joined in
        /// number order.
        /// </summary>
        private byte[] AreaTextOrCrcs(byte[] data) => data.Length != 4
            ? EntityText(State.Areas.FirstOrDefault(x => x.Number == data[0] * 256 + data[1])?.Text)
            : TextCrcs(State.Areas.Select(x => (x.Number, x.Text)));

        /// <summary>
        /// 01 03 33 output language: the output's text. 01 05 33 00 00 language 03: the text CRCs,
        /// as for areas (the stand-in keeps no output above 255, whose text query is also 4 bytes).
        /// </summary>
        private byte[] OutputTextOrCrcs(byte[] data) => data.Length != 4
            ? EntityText(State.Outputs.FirstOrDefault(x => x.Number == data[0])?.Text)
            : TextCrcs(State.Outputs.Select(x => (x.Number, x.Text)));

        private static byte[] TextCrcs(IEnumerable<(int Number, string Text)> items)
        {
            var list = items.ToList();
            var groups = (list.Select(x => x.Number).DefaultIfEmpty(1).Max() - 1) / TextCrcGranularity + 1;
            var crcs = Enumerable.Range(0, groups).Select(i => TextCrc(string.Concat(list
                .Where(x => (x.Number - 1) / TextCrcGranularity == i).OrderBy(x => x.Number).Select(x => x.Text))));
            return new[] { Data, (byte)(TextCrcGranularity / 256), (byte)(TextCrcGranularity % 256) }
                .Concat(crcs.SelectMany(crc => new[] { (byte)(crc / 256), (byte)(crc % 256) })).ToArray();
        }

        /// <summary>
        /// 01 len 2C door...: per door its number and status (see PanelState.DoorStatus).
        /// </summary>
        private byte[] DoorStates(byte[] data)
        {
            if (!data.All(door => State.Doors.Any(x => x.Number == door)))
            {
                return NakBody(DataOutOfRange);
            }

            return new[] { Data }.Concat(data.SelectMany(door => new[] { door, State.DoorStatus.GetValueOrDefault(door, PanelState.DoorLocked) })).ToArray();
        }

        /// <summary>
        /// 01 02 55 camera: control (0x00: http, the camera's own host), host (128), port (2), user
        /// name (32), password (32); the strings padded with 00.
        /// </summary>
        private byte[] CameraLiveData(byte[] data)
        {
            var camera = State.Cameras.FirstOrDefault(x => x.Number == data[0]);
            if (camera == null)
            {
                return NakBody(DataOutOfRange);
            }

            var reply = new byte[195];
            Encoding.UTF8.GetBytes(camera.Host).CopyTo(reply, 1);
            reply[129] = (byte)(camera.Port / 256);
            reply[130] = (byte)(camera.Port % 256);
            Encoding.UTF8.GetBytes(camera.UserName).CopyTo(reply, 131);
            Encoding.UTF8.GetBytes(camera.Password).CopyTo(reply, 163);
            return new[] { Data }.Concat(reply).ToArray();
        }

        private static byte[] EntityText(string text) =>
            text == null ? NakBody(DataOutOfRange) : new[] { Data }.Concat(Encoding.UTF8.GetBytes(text)).ToArray();

        /// <summary>
        /// CRC-16 (polynomial 0x1021, start 0xFFFF) of the text's UTF-8 bytes.
        /// </summary>
        private static int TextCrc(string text)
        {
            var crc = 0xFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b << 8;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }

            return crc;
        }
    }
}
