/*
 * Each test seeds a door status, the set of outputs that are on, or the clock of a default panel.
 * It then opens a session, publishes a command, and waits until the state shows the expected
 * result. A door or output the panel lacks is refused with DataOutOfRange.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.StandIns;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// Door, output and clock commands published on the bus reach the panel stand-in.
    /// </summary>
    public class EntityCommandTests
    {
        /// <summary>
        /// Each command starts from a status it would change. For example, TerminateSecureMode goes
        /// from DoorSecure to DoorLocked, and Cycle goes from DoorLocked to DoorCycling.
        /// </summary>
        [Theory]
        [InlineData(DoorCommands.UnlockDoor, PanelState.DoorLocked, PanelState.DoorUnlocked)]
        [InlineData(DoorCommands.TerminateUnlockMode, PanelState.DoorUnlocked, PanelState.DoorLocked)]
        [InlineData(DoorCommands.Cycle, PanelState.DoorLocked, PanelState.DoorCycling)]
        [InlineData(DoorCommands.Secure, PanelState.DoorLocked, PanelState.DoorSecure)]
        [InlineData(DoorCommands.TerminateSecureMode, PanelState.DoorSecure, PanelState.DoorLocked)]
        public async Task SetDoorMode_sets_the_door(DoorCommands command, byte before, byte after)
        {
            var state = PanelState.MakeDefault();
            state.DoorStatus[1] = before;
            using var session = await RefusedSession.OpenAsync(state);

            await session.PublishAndAwaitAsync(new SetDoorModeCommand(session.SessionId, 1, command), s => s.DoorStatus[1] == after);
        }

        [Theory]
        [InlineData(OutputCommands.On, false, true)]
        [InlineData(OutputCommands.Off, true, false)]
        public async Task ControlOutput_switches_the_output(OutputCommands command, bool before, bool after)
        {
            var state = PanelState.MakeDefault();
            // Output 2 starts on only in the Off case, so each case must flip the output to pass.
            if (before) state.OutputsOn.Add(2);
            using var session = await RefusedSession.OpenAsync(state);

            await session.PublishAndAwaitAsync(new ControlOutputCommand(session.SessionId, 2, command), s => s.OutputsOn.Contains(2) == after);
        }

        [Theory]
        [InlineData(true, "ProcessDoorOperation")]
        [InlineData(false, "ProcessOutputOperation")]
        public async Task A_door_or_output_the_panel_lacks_is_refused(bool door, string operation)
        {
            using var session = await RefusedSession.OpenAsync();
            // MakeDefault has one door and two outputs, so number 9 exists for neither.
            object command = door
                ? new SetDoorModeCommand(session.SessionId, 9, DoorCommands.UnlockDoor)
                : new ControlOutputCommand(session.SessionId, 9, OutputCommands.On);

            var heard = await session.PublishAndHearAsync<OperationFailedEvent>(command);

            Assert.Equal(operation, heard.Operation);
            Assert.Equal(ActionResults.DataOutOfRange, heard.ActionResult);
        }

        [Fact]
        public async Task SyncPanelTime_sets_the_panel_clock_from_this_machine()
        {
            var state = PanelState.MakeDefault();
            // The clock is set far ahead of now, so a sync that did not happen would leave it
            // outside the two-minute window checked below.
            state.Clock = new DateTime(2030, 1, 2, 3, 4, 0);
            using var session = await RefusedSession.OpenAsync(state);

            // The sync is published without waiting for it. The time query published after it is
            // expected to read the clock the sync set.
            session.Bus.Publish(new SyncPanelTimeCommand(session.SessionId));
            var heard = await session.PublishAndHearAsync<PanelTimeEvent>(new GetPanelTimeCommand(session.SessionId));

            Assert.InRange(heard.PanelTime, DateTime.Now.AddMinutes(-2), DateTime.Now);
            Assert.InRange(session.Read(s => s.Clock), DateTime.Now.AddMinutes(-2), DateTime.Now);
        }
    }
}
