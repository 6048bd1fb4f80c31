using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.StandIns;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// Changes at the panel reach the caller: the session subscribes at the panel when its events
    /// start, the panel stand-in pushes event frames when its sensors change its state, and the
    /// session publishes them; the loss, end and reopening of the link are published too. The
    /// session knows no area or point before the panel first tells of it, so a first change is
    /// published as added and the next as changed.
    /// </summary>
    public class PanelEventTests
    {
        private static readonly List<RequestedEvent> Events = new List<RequestedEvent>
        {
            new RequestedEvent { PanelEvent = PanelEvents.AreaAndPointStateChanges, IntervalInSeconds = 1, MetadataRetrievalSeconds = 1 }
        };

        private static async Task<RefusedSession> StartAsync()
        {
            var session = await RefusedSession.OpenAsync(null, Events);
            await ((PanelSession)session.Session).StartEventsAsync(Events);
            Assert.True(session.Read(s => s.Links.Single().Subscribed(PanelState.AlarmKind)));
            return session;
        }

        /// <summary>
        /// The first T of the session that matches; subscribe before causing it.
        /// </summary>
        private static Task<T> Next<T>(RefusedSession session, Func<T, bool> match = null) where T : PanelMessageBase =>
            session.Bus.GetEvent<T>().Where(e => e.SessionId == session.SessionId && (match == null || match(e)))
                .FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

        [Fact]
        public async Task Arming_at_the_panel_or_by_command_and_an_alarm_are_published_with_the_alarm_memory_detail()
        {
            using var session = await StartAsync();

            var added = Next<AreaAddedEvent>(session);
            session.State.ArmArea(1, PanelState.AllOnInstant);
            var area = await added;
            Assert.Equal((1, AreaArmingStates.AllOnInstantArmed), (area.AreaNumber, area.NewAreaArmState));

            // a disarm by the session's own command is told by the panel as well
            var armed = Next<AreaArmStateEvent>(session);
            session.Bus.Publish(new ArmAreasCommand(session.SessionId, new List<int> { 1 }, AreaCommands.Disarm, false));
            var arming = await armed;
            Assert.Equal((1, AreaArmingStates.AllOnInstantArmed, AreaArmingStates.Disarmed), (arming.AreaNumber, arming.PreviousAreaArmState, arming.NewAreaArmState));

            var memory = Next<AlarmMemoryChangedEvent>(session);
            var alarmed = Next<AreaAlarmStateEvent>(session);
            session.State.RaiseAlarm(2);
            var (memoryChange, alarmChange) = (await memory, await alarmed);
            var detail = Assert.Single(memoryChange.AlarmEventDetails);
            Assert.Equal((AlarmTypes.BurglaryAlarm, 1, AlarmEventDetailTypes.Point, 2), (memoryChange.AlarmType, detail.AreaNumber, detail.ItemType, detail.ItemNumber));
            Assert.Empty(alarmChange.PreviousAlarmList);
            var alarm = Assert.Single(alarmChange.NewAlarmList);
            Assert.Equal((1, AlarmTypes.BurglaryAlarm, 2), (alarmChange.AreaNumber, alarm.AlarmType, alarm.ItemNumber));
        }

        [Fact]
        public async Task A_faulted_and_restored_point_is_published()
        {
            using var session = await StartAsync();

            var added = Next<PointAddedEvent>(session);
            session.State.FaultPoint(3);
            Assert.Equal(PointStatuses.Open, (await added).PointStatus);

            var changed = Next<PointStateChangedEvent>(session);
            session.State.FaultPoint(3, false);
            var change = await changed;
            Assert.Equal((3, PointStatuses.Open, PointStatuses.Normal), (change.PointNumber, change.PreviousPointStatus, change.NewPointStatus));
        }

        [Fact]
        public async Task A_link_the_panel_drops_is_published_as_lost_and_a_reconnect_connects_again()
        {
            using var session = await StartAsync();

            var closed = Next<SessionClosedEvent>(session);
            session.Panel.CloseConnections();
            Assert.Equal(SessionClosedReasons.ConnectionLost, (await closed).SessionClosedReason);

            var progress = Next<ConnectionProgressEvent>(session);
            var failed = Next<SessionConnectFailedEvent>(session);
            session.Bus.Publish(new ReconnectWhisper { SessionId = session.SessionId, RequestedEvents = Events });
            Assert.Equal(ConnectionPhases.EstablishingTransport, (await progress).ConnectionPhase);
            Assert.Equal(ActionResults.ProfileExpiredOrNotYetActive, (await failed).ActionResult);
            // The refused reconnect ends its session after publishing the failure; it has when its
            // link is closed, and only then may the test end the client.
            for (var i = 0; i < 100 && session.Read(s => s.Links.Any()); i++) await Task.Delay(50);
        }

        [Fact]
        public async Task Disconnect_is_published_as_a_user_disconnect()
        {
            using var session = await StartAsync();

            var closed = Next<SessionClosedEvent>(session);
            session.Client.Disconnect(session.SessionId);
            Assert.Equal(SessionClosedReasons.UserDisconnected, (await closed).SessionClosedReason);
        }

        [Fact]
        public async Task Subscriptions_the_panel_refuses_are_published_as_a_failed_SetSubcriptions()
        {
            var state = PanelState.MakeDefault();
            state.Answers[0x5F] = PanelProtocol.NakBody(PanelProtocol.InvalidCommand);
            using var session = await RefusedSession.OpenAsync(state, Events);

            var refused = Next<OperationFailedEvent>(session, e => e.ActionResult == ActionResults.InvalidCommand);
            await ((PanelSession)session.Session).StartEventsAsync(Events);

            Assert.Equal("SetSubcriptions", (await refused).Operation);
        }

        [Fact]
        public async Task A_point_bypassed_then_let_go_in_extended_point_events_is_published_with_each_fault_state()
        {
            using var session = await StartAsync();
            var link = session.Read(s => s.Links.Single());

            var added = Next<PointAddedEvent>(session);
            link.Push(ExtendedPointFrame(3, bypassed: false));
            Assert.Equal(PointFaultStates.Normal, (await added).PointFaultState);

            var bypassed = Next<PointStateChangedEvent>(session);
            link.Push(ExtendedPointFrame(3, bypassed: true));
            Assert.Equal(PointFaultStates.Bypassed, (await bypassed).NewPointFaultState);

            var letGo = Next<PointStateChangedEvent>(session);
            link.Push(ExtendedPointFrame(3, bypassed: false));
            var change = await letGo;
            Assert.Equal((PointFaultStates.Bypassed, PointFaultStates.Normal), (change.PreviousPointFaultState, change.NewPointFaultState));
        }

        /// <summary>
        /// A point extended state event (PIE 12) for a normal point in area 1: number (2), status,
        /// area (2), bypassable, point code, two bytes the session does not read, then the bypass
        /// flags.
        /// </summary>
        private static byte[] ExtendedPointFrame(int point, bool bypassed) =>
            PanelProtocol.EventFrame(12, new byte[] { (byte)(point / 256), (byte)(point % 256), PanelState.PointNormal, 0, 1, 1, 0, 0, 0, (byte)(bypassed ? 1 : 0) });
    }
}
