// Stand-in for a panel (a device), used by tests and the example: what the panel's own sensors
// change (arming, faulted points, alarms), and the connections that hear of it. Each change is
// sent as a panel-initiated event frame (PIE, see PanelProtocol.Events.cs) to every connection
// that subscribed to its kind.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.StandIns
{
    public partial class PanelState
    {
        // PIE types (the first byte of a group).
        public const byte AlarmMemoryPie = 0x01, AreaOnOffPie = 0x04, PointStatePie = 0x07;

        // Point statuses as a panel reports them.
        public const byte PointOpen = 0x02, PointNormal = 0x03;

        public const byte BurglaryAlarm = 0x07;
        public const byte PointItem = 0x00;

        // Subscription kinds: each is the index of its flag in the configuration bytes of
        // SetSubscriptions; a point state change is heard through either point flag.
        public const int ArmingKind = 3, DisarmingKind = 4, AlarmKind = 5, PointRestoralKind = 7, PointBypassKind = 12;

        /// <summary>
        /// The connections open now.
        /// </summary>
        public List<PanelLink> Links { get; } = new List<PanelLink>();

        /// <summary>
        /// The alarms the panel remembers, in the order raised.
        /// </summary>
        public List<AlarmMemoryEntry> AlarmMemory { get; } = new List<AlarmMemoryEntry>();

        /// <summary>
        /// Sets an area's arming (see PanelState.Areas.cs) and tells the connections that
        /// subscribed to arming, or to disarming for Disarmed.
        /// </summary>
        public void ArmArea(int area, byte arming)
        {
            lock (this)
            {
                AreaArming[area] = arming;
                Send(AreaOnOffPie, NumberAnd(area, arming), arming == Disarmed ? DisarmingKind : ArmingKind);
            }
        }

        /// <summary>
        /// Opens (faults) or restores a point and tells the connections that subscribed to point
        /// changes.
        /// </summary>
        public void FaultPoint(int point, bool faulted = true)
        {
            lock (this)
            {
                if (faulted) FaultedPoints.Add(point);
                else FaultedPoints.Remove(point);
                Send(PointStatePie, NumberAnd(point, faulted ? PointOpen : PointNormal), PointRestoralKind, PointBypassKind);
            }
        }

        /// <summary>
        /// Raises an alarm of the type at a point, in the point's area, and tells the connections
        /// that subscribed to alarms how many alarms of that type the memory now holds.
        /// </summary>
        public void RaiseAlarm(int point, byte alarmType = BurglaryAlarm)
        {
            lock (this)
            {
                var area = Points.Single(p => p.Number == point).Area;
                AlarmMemory.Add(new AlarmMemoryEntry { AlarmType = alarmType, Area = area, ItemType = PointItem, Item = point });
                Send(AlarmMemoryPie, new[] { alarmType }.Concat(NumberAnd(AlarmMemory.Count(a => a.AlarmType == alarmType))).ToArray(), AlarmKind);
            }
        }

        private void Send(byte pieType, byte[] entry, params int[] kinds)
        {
            var frame = PanelProtocol.EventFrame(pieType, entry);
            foreach (var link in Links.Where(l => kinds.Any(l.Subscribed)))
            {
                link.Push(frame);
            }
        }

        /// <summary>
        /// A number as two bytes, big-endian, then the extra bytes.
        /// </summary>
        private static byte[] NumberAnd(int number, params byte[] more) =>
            new[] { (byte)(number / 256), (byte)(number % 256) }.Concat(more).ToArray();
    }

    public class AlarmMemoryEntry
    {
        public byte AlarmType { get; set; }
        public int Area { get; set; }
        public byte ItemType { get; set; }
        public int Item { get; set; }
    }

    /// <summary>
    /// One connection to the panel: what it subscribed to, and the one way frames are written to
    /// it, so that a reply and a pushed event never overlap.
    /// </summary>
    public sealed class PanelLink
    {
        private readonly SemaphoreSlim _writing = new SemaphoreSlim(1, 1);
        private readonly Func<byte[], Task> _write;

        public PanelLink(Func<byte[], Task> write, Action close)
        {
            _write = write;
            Close = close;
        }

        /// <summary>
        /// The configuration bytes of the last SetSubscriptions; before one, nothing is
        /// subscribed.
        /// </summary>
        public byte[] Subscriptions { get; set; } = new byte[10];

        public bool Subscribed(int kind) => kind < Subscriptions.Length && Subscriptions[kind] != 0;

        /// <summary>
        /// Ends the connection, as a panel does when it drops a link.
        /// </summary>
        public Action Close { get; }

        public async Task WriteAsync(byte[] frame)
        {
            await _writing.WaitAsync();
            try
            {
                await _write(frame);
            }
            finally
            {
                _writing.Release();
            }
        }

        /// <summary>
        /// Writes without waiting; a frame for a connection that has gone is dropped.
        /// </summary>
        public void Push(byte[] frame) =>
            WriteAsync(frame).ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
    }
}
