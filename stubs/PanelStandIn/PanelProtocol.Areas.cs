// Stand-in for a panel (a device), used by tests and the example: the area commands (arming,
// bells, sensors, watch mode, report) and the point bypass commands. Each is answered with an ACK
// once it has changed the panel's state, or refused whole with a NAK and its reason: an area or
// point number the panel doesn't have gets DataOutOfRange; a plain arm of an area with a faulted,
// unbypassed point gets CannotArmPanel.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.StandIns
{
    public partial class PanelProtocol
    {
        private const byte DisarmCommand = 0x01;

        /// <summary>
        /// Arm command → the arming state it leaves its areas in.
        /// </summary>
        private static readonly Dictionary<byte, byte> ArmingAfter = new Dictionary<byte, byte>
        {
            [DisarmCommand] = PanelState.Disarmed,
            [0x02] = PanelState.AllOnInstant, [0x07] = PanelState.AllOnInstant,
            [0x03] = PanelState.AllOnExitDelay, [0x06] = PanelState.AllOnExitDelay,
            [0x0C] = PanelState.AllOnExitDelay, [0x0F] = PanelState.AllOnExitDelay,
            [0x04] = PanelState.PartOnInstant, [0x09] = PanelState.PartOnInstant,
            [0x05] = PanelState.PartOnExitDelay, [0x08] = PanelState.PartOnExitDelay,
            [0x0A] = PanelState.PartOnExitDelay, [0x0D] = PanelState.PartOnExitDelay,
        };

        private static readonly HashSet<byte> ForcedArms = new HashSet<byte> { 0x06, 0x07, 0x08, 0x09, 0x0D, 0x0F };

        partial void AddAreaCommands()
        {
            _standardCommands[0x18] = data => ForAreas(NumberPairs(data), area =>
                State.SensorResets[area] = State.SensorResets.GetValueOrDefault(area) + 1);
            _standardCommands[0x19] = data => ForAreas(NumberPairs(data), area => State.AreasWithBellsOn.Remove(area));
            _standardCommands[0x1A] = data => ForAreas(NumberPairs(data), area => State.AreasWithBellsOn.Add(area));
            _standardCommands[0x1B] = SendReport;
            _standardCommands[0x27] = ArmAreas;
            _standardCommands[0x2A] = SetWatchMode;
            _standardCommands[0x3A] = data => ForPoints(NumberPairs(data), point => State.BypassedPoints.Add(point));
            _standardCommands[0x3B] = data => ForPoints(NumberPairs(data), point => State.BypassedPoints.Remove(point));
        }

        /// <summary>
        /// 01 len 27 command areaBitmap: arms or disarms the areas (see ArmingAfter), telling the
        /// connections that subscribed (see PanelState.ArmArea).
        /// </summary>
        private byte[] ArmAreas(byte[] data)
        {
            if (data.Length < 2)
            {
                return NakBody(InvalidLengthSize);
            }

            if (!ArmingAfter.TryGetValue(data[0], out var arming))
            {
                return NakBody(DataOutOfRange);
            }

            var areas = BitmapNumbers(data.Skip(1));
            var plainArm = data[0] != DisarmCommand && !ForcedArms.Contains(data[0]);
            var notReady = State.Points.Any(p => areas.Contains(p.Area) && State.FaultedPoints.Contains(p.Number) && !State.BypassedPoints.Contains(p.Number));
            if (plainArm && notReady && areas.All(HasArea))
            {
                return NakBody(CannotArmPanel);
            }

            return ForAreas(areas, area => State.ArmArea(area, arming));
        }

        /// <summary>
        /// 01 len 2A state areaBitmap: watch mode off (0x00) or on (0x01) in the areas.
        /// </summary>
        private byte[] SetWatchMode(byte[] data)
        {
            if (data.Length < 2)
            {
                return NakBody(InvalidLengthSize);
            }

            return ForAreas(BitmapNumbers(data.Skip(1)), area =>
            {
                if (data[0] == 0x01) State.AreasInWatchMode.Add(area);
                else State.AreasInWatchMode.Remove(area);
            });
        }

        /// <summary>
        /// 01 02 1B report: 0x00 a test report, 0x01 a status report.
        /// </summary>
        private byte[] SendReport(byte[] data)
        {
            if (data.Length != 1)
            {
                return NakBody(InvalidLengthSize);
            }

            State.ReportsSent.Add(data[0]);
            return new[] { Ack };
        }

        private bool HasArea(int number) => State.Areas.Any(a => a.Number == number);

        private byte[] ForAreas(List<int> areas, Action<int> change) =>
            ForAll(areas, HasArea, change);

        private byte[] ForPoints(List<int> points, Action<int> change) =>
            ForAll(points, number => State.Points.Any(p => p.Number == number), change);

        /// <summary>
        /// Changes each item if the panel has them all; otherwise changes none and refuses.
        /// </summary>
        private static byte[] ForAll(List<int> numbers, Func<int, bool> exists, Action<int> change)
        {
            if (!numbers.All(exists))
            {
                return NakBody(DataOutOfRange);
            }

            numbers.ForEach(change);
            return new[] { Ack };
        }

        /// <summary>
        /// Big-endian 16-bit numbers, one after another.
        /// </summary>
        private static List<int> NumberPairs(byte[] data) =>
            Enumerable.Range(0, data.Length / 2).Select(i => data[i * 2] * 256 + data[i * 2 + 1]).ToList();

        /// <summary>
        /// Number n at bit n-1: byte (n-1)/8, mask 0x80 >> ((n-1) % 8).
        /// </summary>
        private static List<int> BitmapNumbers(IEnumerable<byte> bitmap) =>
            bitmap.SelectMany((b, i) => Enumerable.Range(0, 8).Where(k => (b & (0x80 >> k)) != 0).Select(k => i * 8 + k + 1)).ToList();
    }
}
