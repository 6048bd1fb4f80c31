/*
 * Each test seeds the arming, fault, watch-mode or reply tables of a PanelState before the session
 * opens. It then publishes one command and either waits for a condition over that state or hears
 * the single OperationFailedEvent the command produces. Tests that pass no state open the session
 * without one and rely on its arming, bypass, bell, reset and watch-mode collections starting
 * empty. A refusal test reads the state afterwards through session.Read, to show that the refused
 * command left it as it was.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.StandIns;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// Area and point commands published on the bus reach the panel stand-in. The code publishes
    /// nothing when the panel accepts one, so a test waits for the panel's state to change; a
    /// refusal comes back as an OperationFailedEvent.
    /// </summary>
    public class AreaCommandTests
    {
        /// <summary>
        /// Several commands land on the same arming byte: the forced variants expect what their
        /// unforced forms do, StayOneArm and ForceStayOneArm expect PartOnExitDelay, and AwayArm
        /// and ForceAwayArm expect AllOnExitDelay.
        /// </summary>
        [Theory]
        [InlineData(AreaCommands.Disarm, PanelState.Disarmed)]
        [InlineData(AreaCommands.AllOnInstant, PanelState.AllOnInstant)]
        [InlineData(AreaCommands.AllOnDelay, PanelState.AllOnExitDelay)]
        [InlineData(AreaCommands.PartOnInstant, PanelState.PartOnInstant)]
        [InlineData(AreaCommands.PartOnDelay, PanelState.PartOnExitDelay)]
        [InlineData(AreaCommands.ForceAllOnDelay, PanelState.AllOnExitDelay)]
        [InlineData(AreaCommands.ForceAllOnInstant, PanelState.AllOnInstant)]
        [InlineData(AreaCommands.ForcePartOnDelay, PanelState.PartOnExitDelay)]
        [InlineData(AreaCommands.ForcePartOnInstant, PanelState.PartOnInstant)]
        [InlineData(AreaCommands.StayOneArm, PanelState.PartOnExitDelay)]
        [InlineData(AreaCommands.ForceStayOneArm, PanelState.PartOnExitDelay)]
        [InlineData(AreaCommands.AwayArm, PanelState.AllOnExitDelay)]
        [InlineData(AreaCommands.ForceAwayArm, PanelState.AllOnExitDelay)]
        public async Task ArmAreas_sets_the_arming_state_of_the_areas(AreaCommands command, byte arming)
        {
            var state = PanelState.MakeDefault();
            // Both areas start in the opposite state, so the awaited condition can only come true
            // through the command. Disarm starts from AllOnInstant, and every other case starts
            // from Disarmed.
            state.AreaArming[1] = state.AreaArming[2] = command == AreaCommands.Disarm ? PanelState.AllOnInstant : PanelState.Disarmed;
            using var session = await RefusedSession.OpenAsync(state);

            // The last argument is false, so there is no forced retry; the condition needs both
            // areas 1 and 2 at the expected byte at once.
            await session.PublishAndAwaitAsync(new ArmAreasCommand(session.SessionId, new List<int> { 1, 2 }, command, false),
                s => s.AreaArming[1] == arming && s.AreaArming[2] == arming);
        }

        [Fact]
        public async Task ArmAreas_of_a_not_ready_area_is_refused_and_TryForceIfFails_sends_the_forced_arm()
        {
            var state = PanelState.MakeDefault();
            // MakeDefault puts point 1 in area 1, so faulting it leaves area 1 not ready to arm.
            state.FaultedPoints.Add(1);
            using var session = await RefusedSession.OpenAsync(state);

            // The first attempt does not ask for a forced retry, so the panel's refusal reaches
            // the bus as a failed operation.
            var refused = await session.PublishAndHearAsync<OperationFailedEvent>(
                new ArmAreasCommand(session.SessionId, new List<int> { 1 }, AreaCommands.AllOnDelay, false));
            Assert.Equal(ActionResults.CannotArmPanel, refused.ActionResult);
            // The refused arm leaves no arming entry at all for area 1.
            Assert.False(session.Read(s => s.AreaArming.ContainsKey(1)));

            // The same command with true asks for the forced arm after the refusal, and only that
            // arms area 1 with the exit delay.
            await session.PublishAndAwaitAsync(new ArmAreasCommand(session.SessionId, new List<int> { 1 }, AreaCommands.AllOnDelay, true),
                s => s.AreaArming.GetValueOrDefault(1) == PanelState.AllOnExitDelay); // only a forced arm arms it
        }

        [Fact]
        public async Task BypassPoints_and_UnbypassPoints_change_the_bypassed_points()
        {
            using var session = await RefusedSession.OpenAsync();

            // Points 1 and 3 lie in different areas. SetEquals demands the exact set, so any extra
            // bypassed point fails the wait.
            await session.PublishAndAwaitAsync(new BypassPointsCommand(session.SessionId, new List<int> { 1, 3 }),
                s => s.BypassedPoints.SetEquals(new[] { 1, 3 }));
            // Unbypassing 1 must leave 3 bypassed, which shows the command touches only the points
            // it lists.
            await session.PublishAndAwaitAsync(new UnbypassPointsCommand(session.SessionId, new List<int> { 1 }),
                s => s.BypassedPoints.SetEquals(new[] { 3 }));
        }

        [Fact]
        public async Task ActivateBells_and_SilenceBells_turn_the_bells_on_and_off()
        {
            using var session = await RefusedSession.OpenAsync();

            // SetEquals needs exactly areas 1 and 2 to have their bells on.
            await session.PublishAndAwaitAsync(new ActivateBellsCommand(session.SessionId, new List<int> { 1, 2 }),
                s => s.AreasWithBellsOn.SetEquals(new[] { 1, 2 }));
            // Silencing area 2 must leave area 1's bells on.
            await session.PublishAndAwaitAsync(new SilenceBellsCommand(session.SessionId, new List<int> { 2 }),
                s => s.AreasWithBellsOn.SetEquals(new[] { 1 }));
        }

        [Fact]
        public async Task ResetSensors_resets_the_sensors_of_the_areas()
        {
            using var session = await RefusedSession.OpenAsync();

            await session.PublishAndAwaitAsync(new ResetSensorsCommand(session.SessionId, new List<int> { 2 }),
                s => s.SensorResets.GetValueOrDefault(2) == 1 && !s.SensorResets.ContainsKey(1));
        }

        [Theory]
        [InlineData(DiagnosticReports.TestReport, 0x00)]
        [InlineData(DiagnosticReports.StatusReport, 0x01)]
        public async Task SendReport_sends_the_report(DiagnosticReports report, byte sent)
        {
            using var session = await RefusedSession.OpenAsync();

            // SequenceEqual requires exactly one report, the expected one, to have been sent.
            await session.PublishAndAwaitAsync(new SendReportCommand(session.SessionId, report),
                s => s.ReportsSent.SequenceEqual(new[] { sent }));
        }

        [Theory]
        [InlineData(WatchModeStates.On)]
        [InlineData(WatchModeStates.Off)]
        public async Task SetWatchModeState_sets_watch_mode_in_the_areas(WatchModeStates watchMode)
        {
            var state = PanelState.MakeDefault();
            // For Off, both areas start in watch mode so that the change to area 2 can be seen.
            // Traced: On ends with {2}, and Off ends with {1}.
            if (watchMode == WatchModeStates.Off) state.AreasInWatchMode.UnionWith(new[] { 1, 2 });
            using var session = await RefusedSession.OpenAsync(state);

            // The check on area 1 shows that only the listed area 2 changed.
            await session.PublishAndAwaitAsync(new SetWatchModeStateCommand(session.SessionId, new List<int> { 2 }, watchMode),
                s => s.AreasInWatchMode.Contains(2) == (watchMode == WatchModeStates.On) && s.AreasInWatchMode.Contains(1) == (watchMode == WatchModeStates.Off));
        }

        /// <summary>
        /// The strings are the Operation names a refusal carries for each command.
        /// </summary>
        [Theory]
        [InlineData("ProcessArmOperation")]
        [InlineData("BypassPoints")]
        [InlineData("UnbypassPoints")]
        [InlineData("ActivateBells")]
        [InlineData("SilenceBells")]
        [InlineData("ResetSensors")]
        [InlineData("SetWatchModeState")]
        public async Task A_command_for_a_number_the_panel_lacks_is_refused_whole(string operation)
        {
            using var session = await RefusedSession.OpenAsync();
            var id = session.SessionId;
            // MakeDefault has areas 1 and 2 and points 1 to 4, so 9 is out of range while 1 is
            // valid. The valid number shows that a partly valid list is refused in full.
            var withNine = new List<int> { 1, 9 };
            object command = operation switch
            {
                "ProcessArmOperation" => new ArmAreasCommand(id, withNine, AreaCommands.AllOnInstant, false),
                "BypassPoints" => new BypassPointsCommand(id, withNine),
                "UnbypassPoints" => new UnbypassPointsCommand(id, withNine),
                "ActivateBells" => new ActivateBellsCommand(id, withNine),
                "SilenceBells" => new SilenceBellsCommand(id, withNine),
                "ResetSensors" => new ResetSensorsCommand(id, withNine),
                _ => new SetWatchModeStateCommand(id, withNine, WatchModeStates.On),
            };

            var refused = await session.PublishAndHearAsync<OperationFailedEvent>(command);

            Assert.Equal(ActionResults.DataOutOfRange, refused.ActionResult);
            Assert.Equal(operation, refused.Operation);
            // Every collection is still empty, so neither number 1 nor number 9 was applied.
            Assert.True(session.Read(s => s.AreaArming.Count == 0 && s.BypassedPoints.Count == 0 && s.AreasWithBellsOn.Count == 0
                && s.SensorResets.Count == 0 && s.AreasInWatchMode.Count == 0));
        }

        [Fact]
        public async Task A_report_the_panel_refuses_is_published_as_a_failed_SendReport()
        {
            var state = PanelState.MakeDefault();
            // The reply to command code 0x1B is replaced with a NAK carrying InvalidCommand.
            state.Answers[0x1B] = PanelProtocol.NakBody(PanelProtocol.InvalidCommand);
            using var session = await RefusedSession.OpenAsync(state);

            var refused = await session.PublishAndHearAsync<OperationFailedEvent>(new SendReportCommand(session.SessionId, DiagnosticReports.TestReport));

            // The NAK's code comes back as the ActionResult under the operation name SendReport.
            Assert.Equal(("SendReport", ActionResults.InvalidCommand), (refused.Operation, refused.ActionResult));
        }
    }
}
