using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk;
using Ixdalin.Security.Sdk._Internal.Messages;
using Ixdalin.Security.Sdk._Internal.Trackers;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.SDK.Messages;
using Ixdalin.StandIns;
using Xunit;
using PointState = Ixdalin.Security.Sdk._Internal.Dtos.PointState;

namespace Ixdalin.Tests
{
    /// <summary>
    /// Changes made at the panel stand-in reach the caller: the monitors StartEventsAsync starts
    /// see them at their next poll, and the refresh commands and ConfigurationChangedWhisper
    /// re-read them.
    /// </summary>
    public class MonitorTests
    {
        /// <summary>
        /// Each row gives the monitored kind, a match for an event the first poll publishes as a
        /// baseline, an edit to the panel state, and a match for the event that edit must yield.
        /// For example, the door row expects door 1 to go from Locked to Unlocked once
        /// DoorStatus[1] is set to DoorUnlocked.
        /// </summary>
        public static TheoryData<PanelEvents, Func<PanelMessageBase, bool>, Action<PanelState>, Func<PanelMessageBase, bool>> StateChanges => new()
        {
            {
                PanelEvents.DoorStateChanges, e => e is DoorAddedEvent, s => s.DoorStatus[1] = PanelState.DoorUnlocked,
                e => e is DoorStateChangedEvent { DoorNumber: 1, PreviousDoorMode: DoorModes.Locked, NewDoorMode: DoorModes.Unlocked }
            },
            {
                PanelEvents.PanelStateChanges, e => e is PowerStateChangedEvent { NewPowerState: PowerStates.Normal }, s => s.AcFailed = true,
                e => e is PowerStateChangedEvent { PreviousPowerState: PowerStates.Normal, NewPowerState: PowerStates.Failed }
            },
            {
                PanelEvents.AreaAndPointStateChanges, e => e is PointAddedEvent, s => s.BypassedPoints.Add(2),
                e => e is PointStateChangedEvent { PointNumber: 2, NewPointFaultState: PointFaultStates.Bypassed }
            },
            {
                PanelEvents.OutputStateChanges, e => e is OutputAddedEvent { OutputNumber: 1, IsOn: false }, s => s.OutputsOn.Add(1),
                e => e is OutputStateChangedEvent { OutputNumber: 1, IsOn: true }
            },
        };

        /// <summary>
        /// Runs once per row of StateChanges, so each monitor kind is checked in isolation.
        /// </summary>
        [Theory]
        [MemberData(nameof(StateChanges))]
        public async Task A_state_changed_at_the_panel_is_published_by_the_next_poll(PanelEvents kind, Func<PanelMessageBase, bool> known, Action<PanelState> change, Func<PanelMessageBase, bool> changed)
        {
            var state = PanelState.MakeDefault();
            state.Pies.Clear(); // points are polled only when the panel sends no point events
            // StartAsync returns only after the baseline event, so the edit below shows as a
            // change to a known entity rather than as an addition.
            using var session = await StartAsync(state, new[] { kind }, known);

            // Hear subscribes at once, before the edit, so the poll that carries the change cannot
            // publish before anyone listens.
            var heard = Hear(session, changed);
            // Read takes a function with a result, so the statement lambda returns true after
            // making the change.
            session.Read(s => { change(s); return true; });

            // Completes on the first matching event; if no poll publishes one within ten seconds,
            // the test fails with a timeout.
            await heard;
        }

        [Fact]
        public async Task A_text_changed_at_the_panel_is_published_by_the_door_and_output_text_refreshes_and_the_camera_monitor()
        {
            var state = PanelState.MakeDefault();
            // The camera has a host and port, so the camera monitor has a configured camera whose
            // text it can report.
            state.Cameras.Add(new Camera { Number = 1, Text = "Drive", Host = "camera.example", Port = 8080 });
            // The three baseline matches stand for door, camera and output 2 being known before
            // any text is edited.
            using var session = await StartAsync(state, new[] { PanelEvents.DoorStateChanges, PanelEvents.CameraStateChanges, PanelEvents.OutputStateChanges },
                e => e is DoorAddedEvent, e => e is EntityTextChangedEvent { EntityTextTypes: EntityTextTypes.Camera, EntityText: "Drive" },
                e => e is OutputAddedEvent { OutputNumber: 2 });

            // All three listeners are in place before any edit, so the order in which the events
            // arrive does not matter.
            var door = Hear(session, e => e is EntityTextChangedEvent { EntityTextTypes: EntityTextTypes.Door, EntityNumber: 1, EntityText: "Back office" });
            var camera = Hear(session, e => e is EntityTextChangedEvent { EntityTextTypes: EntityTextTypes.Camera, EntityNumber: 1, EntityText: "Gate" });
            var output = Hear(session, e => e is EntityTextChangedEvent { EntityTextTypes: EntityTextTypes.Output, EntityNumber: 2, EntityText: "Porch" });
            // Doors[0] is door 1 and Outputs[1] is output 2, which are the entity numbers the
            // listeners above expect.
            session.Read(s => s.Doors[0].Text = "Back office");
            session.Read(s => s.Cameras[0].Text = "Gate");
            session.Read(s => s.Outputs[1].Text = "Porch"); // the output text CRC changes
            // The camera text is not refreshed by any command here; the camera monitor's own poll
            // has to pick up "Gate".
            session.Bus.Publish(new RefreshDoorTextCommand(session.SessionId));
            session.Bus.Publish(new RefreshOutputTextCommand(session.SessionId)); // the output monitor's own text check may come first

            // Awaiting in sequence is fine because each task already holds its event even if it
            // arrived before the others.
            await door;
            await camera;
            await output;
        }

        [Fact]
        public async Task A_user_added_at_the_panel_is_heard_by_RefreshUserNames()
        {
            using var session = await RefusedSession.OpenAsync();
            // Awaiting this first refresh makes the existing users known, so the next refresh
            // reports only what is new.
            await session.PublishAndHearAsync<PanelUsersAddedEvent>(new RefreshUserNamesCommand(session.SessionId)); // users 0 and 1

            session.Read(s => { s.Users.Add(new PanelUser { Number = 5, Name = "Cleaner", Passcode = "4711" }); return true; });
            // PublishAndHearAsync waits for the PanelUsersAddedEvent that this second refresh
            // produces.
            var heard = await session.PublishAndHearAsync<PanelUsersAddedEvent>(new RefreshUserNamesCommand(session.SessionId));

            // Only user 5 is reported, so users already reported by the first refresh are not
            // repeated.
            Assert.Equal(new[] { 5 }, heard.UserSummaries.Select(x => x.UserNumber));
        }

        [Fact]
        public async Task An_authority_level_changed_at_the_panel_is_heard_by_RefreshAuthorityLevels()
        {
            using var session = await RefusedSession.OpenAsync();
            // The first refresh reports the levels as added; afterwards a difference in a known
            // level is reported as a change.
            await session.PublishAndHearAsync<AuthorityLevelAddedEvent>(new RefreshAuthorityLevelsCommand(session.SessionId)); // the levels, new to the session

            session.Read(s => s.AuthorityLevelMaps[3] = new byte[] { 0, 0, 0x10, 0, 0, 0, 0, 0, 0, 0, 0 }); // level 3 may silence bells
            // The listener is set up before the refresh is published, because the refresh may
            // answer quickly.
            var heard = Hear(session, e => e is AuthorityLevelChangedEvent { AuthorityLevel: { LevelNumber: 3, SilenceBell: true } });
            session.Bus.Publish(new RefreshAuthorityLevelsCommand(session.SessionId));

            await heard;
        }

        [Fact]
        public async Task ConfigurationChangedWhisper_cycles_the_subscriptions_then_learns_the_areas_whose_text_changes_are_then_published()
        {
            // No baseline matches are passed, so StartAsync returns right after starting the area
            // and point monitor.
            using var session = await StartAsync(PanelState.MakeDefault(), new[] { PanelEvents.AreaAndPointStateChanges });

            // The command count taken before the whisper lets the later check look only at
            // commands the whisper caused.
            var before = session.Read(s => s.ReceivedCommands.Count);
            // Area 2 being added shows that the whisper made the session learn the panel's areas.
            var added = Hear(session, e => e is AreaAddedEvent { AreaNumber: 2 });
            session.Bus.Publish(new ConfigurationChangedWhisper(session.SessionId));
            await added;
            var sent = session.Read(s => s.ReceivedCommands.Skip(before).ToList());
            // IndexOf gives -1 for a missing byte, so the first test requires 0xC6 to be present;
            // the chain then needs the first 0xC6 before the first 0x5F, and that before the last
            // 0x24.
            Assert.True(0 <= sent.IndexOf(0xC6) && sent.IndexOf(0xC6) < sent.IndexOf(0x5F) && sent.IndexOf(0x5F) < sent.LastIndexOf(0x24)); // cycled, then the areas read

            // Once the whisper has taught the session the areas, the area monitor's own poll
            // reports this text change without any command.
            var text = Hear(session, e => e is EntityTextChangedEvent { EntityTextTypes: EntityTextTypes.Area, EntityNumber: 2, EntityText: "Stock room" });
            session.Read(s => s.Areas[1].Text = "Stock room"); // the area text CRC changes
            await text;
        }

        [Fact]
        public void Every_point_of_a_large_poll_is_reported_once_as_added_then_once_as_changed()
        {
            // The tracker sorts a poll's points on pool threads that all add to one changeset;
            // each poll gives them another chance to meet.
            var numbers = Enumerable.Range(1, 500).ToList();
            for (var session = 1; session <= 100; session++)
            {
                var tracker = new Tracker(new SessionInfoProvider(new SessionInfo(session), null));
                // The first poll sees all 500 points for the first time, so every one must appear
                // in NewPoints.
                var added = tracker.DetermineChangedPointStates(numbers.Select(n => new PointState(n, PointFaultStates.Normal, PointStatuses.Normal)).ToList());
                // The second poll marks every point bypassed, so each must appear as changed and
                // none as new.
                var bypassed = tracker.DetermineChangedPointStates(numbers.Select(n => new PointState(n, PointFaultStates.Bypassed, PointStatuses.Normal)).ToList());
                // Threads add in no fixed order, so the numbers are sorted; equality with 1 to 500
                // means no point was lost or reported twice.
                Assert.Equal(numbers, added.NewPoints.Select(p => p.Number).OrderBy(n => n));
                Assert.Equal(numbers, bypassed.ChangedPointStates.Select(p => p.Number).OrderBy(n => n));
                Assert.Empty(bypassed.NewPoints);
            }
        }

        [Fact]
        public void Every_user_name_changed_at_once_is_reported_once()
        {
            // The tracker compares the names on pool threads that all add to one changeset;
            // each refresh gives them another chance to meet.
            var numbers = Enumerable.Range(1, 500).ToList();
            var tracker = new Tracker(new SessionInfoProvider(new SessionInfo(1), null));
            // The 500 users are registered first, so the name comparisons below run against users
            // the tracker already knows.
            tracker.DetermineChangedPanelUsers(numbers);
            for (var refresh = 1; refresh <= 200; refresh++)
            {
                // Each name contains the refresh number, so every name differs from the one before
                // and all 500 count as changed in every refresh.
                var changes = tracker.DetermineChangedUserNames(numbers.Select(n => new UserSummary { UserNumber = n, UserName = $"User {n} {refresh}" }).ToList());
                Assert.Equal(numbers, changes.UpdatedUserNames.Select(u => u.UserNumber).OrderBy(n => n));
            }
        }

        /// <summary>
        /// Opens a session and starts its monitors for the events, each polling every second;
        /// waits for an event matching each of known, which the first polls publish.
        /// </summary>
        private static async Task<RefusedSession> StartAsync(PanelState state, PanelEvents[] events, params Func<PanelMessageBase, bool>[] known)
        {
            // With both intervals at one second, states and metadata are each read once a second.
            var requested = events.Select(e => new RequestedEvent { PanelEvent = e, IntervalInSeconds = 1, MetadataRetrievalSeconds = 1 }).ToList();
            var session = await RefusedSession.OpenAsync(state, requested);
            // ToList runs Hear for every match now, so the listeners exist before
            // StartEventsAsync; a lazy Select would subscribe only at WhenAll and could miss the
            // first polls.
            var first = known.Select(match => Hear(session, match)).ToList();
            // StartEventsAsync is called on the concrete PanelSession behind the session's Session
            // property.
            await ((PanelSession)session.Session).StartEventsAsync(requested);
            // WhenAll faults if any of the baseline events times out, which fails the caller's
            // test before it makes its change.
            await Task.WhenAll(first);
            // The caller owns the returned session and disposes it through its using declaration.
            return session;
        }

        /// <summary>
        /// Events of other sessions are filtered out by SessionId, and FirstAsync ends the
        /// subscription after the first match. ToTask subscribes at once, and Timeout turns a
        /// missing event into a faulted task after ten seconds.
        /// </summary>
        private static Task<PanelMessageBase> Hear(RefusedSession session, Func<PanelMessageBase, bool> match) =>
            session.Bus.GetEvent<PanelMessageBase>().Where(e => e.SessionId == session.SessionId && match(e))
                .FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

        /// <summary>
        /// Each row pairs a monitor kind with a command byte that monitor sends on every poll, so
        /// the sends can be counted.
        /// </summary>
        public static TheoryData<PanelEvents, byte> SlowPolls => new()
        {
            { PanelEvents.DoorStateChanges, 0x2C }, // door states
            { PanelEvents.OutputStateChanges, 0x31 }, // output states
            { PanelEvents.CameraStateChanges, 0x56 }, // configured cameras
            { PanelEvents.AreaAndPointStateChanges, 0x29 }, // area text CRCs
        };

        [Theory]
        [MemberData(nameof(SlowPolls))]
        public async Task A_poll_the_panel_answers_slowly_ends_before_the_next_poll_starts(PanelEvents kind, byte command)
        {
            var state = PanelState.MakeDefault();
            // Gives the camera monitor a configured camera, so its poll has an answer to wait on.
            state.Cameras.Add(new Camera { Number = 1, Text = "Drive" });
            using var session = await StartAsync(state, new[] { kind });
            session.State.ArmArea(1, PanelState.AllOnInstant); // the area monitor checks the text of the areas it knows
            session.State.ArmArea(2, PanelState.AllOnInstant);
            // At least three sends means the monitor is past its first reads and is polling
            // steadily; UntilAsync allows about five seconds for that.
            await UntilAsync(() => session.Read(s => s.ReceivedCommands.Count(c => c == command) >= 3)); // past the first texts read

            session.Read(s => s.AnswerDelays[command] = TimeSpan.FromSeconds(3));
            await UntilAsync(() => session.Read(s => !s.AnswerDelays.ContainsKey(command))); // the panel holds that answer
            var polls = session.Read(s => s.ReceivedCommands.Count(c => c == command));
            await Task.Delay(TimeSpan.FromSeconds(3.4)); // until 0.4 s after the answer, within the polling interval

            // An unchanged count means no poll of this command started while the slow one was
            // pending or in the 0.4 seconds after it ended.
            Assert.Equal(polls, session.Read(s => s.ReceivedCommands.Count(c => c == command)));
        }

        [Fact]
        public async Task The_name_of_a_panels_only_user_is_heard_by_RefreshUserNames()
        {
            var state = PanelState.MakeDefault();
            // Leaves user 1 as the panel's only user.
            state.Users.RemoveAll(x => x.Number != 1);
            using var session = await RefusedSession.OpenAsync(state);

            // The listener waits for user 1 to be reported by name after the refresh.
            var heard = Hear(session, e => e is PanelUserUpdatedEvent { PanelUserSummary: { UserNumber: 1, Name: "User 1" } });
            session.Bus.Publish(new RefreshUserNamesCommand(session.SessionId));

            await heard;
        }

        [Fact]
        public async Task A_camera_password_with_reserved_characters_is_escaped_in_the_camera_address()
        {
            var state = PanelState.MakeDefault();
            // The password holds '@' and ':', which are reserved in the user-info part of an
            // address.
            state.Cameras.Add(new Camera { Number = 1, Text = "Drive", Host = "camera.example", Port = 8080, UserName = "viewer", Password = "p@ss:1" });
            var requested = new List<RequestedEvent> { new RequestedEvent { PanelEvent = PanelEvents.CameraStateChanges, IntervalInSeconds = 1, MetadataRetrievalSeconds = 1 } };
            using var session = await RefusedSession.OpenAsync(state, requested);

            var heard = Hear(session, e => e is CameraAddressChangedEvent { CameraNumber: 1 });
            await ((PanelSession)session.Session).StartEventsAsync(requested);

            var address = ((CameraAddressChangedEvent)await heard).CameraAddress;
            // Each reserved character is percent-escaped: "p@ss:1" becomes "p%40ss%3A1", while the
            // colon between user name and password stays literal.
            Assert.Equal(("camera.example", 8080, "viewer:p%40ss%3A1"), (address.Host, address.Port, address.UserInfo));
        }

        [Fact]
        public async Task A_panel_state_poll_that_fails_waits_out_the_polling_interval_before_the_next()
        {
            using var session = await StartAsync(PanelState.MakeDefault(), new[] { PanelEvents.PanelStateChanges });
            // Waits for the first panel state poll so the failing answer below replaces one that
            // already worked.
            await UntilAsync(() => session.Read(s => s.ReceivedCommands.Contains(0x20)));

            // Setting the short answer and counting the sends happen in one Read call, so no poll
            // can fall between the two.
            var polls = session.Read(s => { s.Answers[0x20] = new[] { PanelProtocol.Data }; return s.ReceivedCommands.Count(c => c == 0x20); }); // a panel status too short to read
            await Task.Delay(TimeSpan.FromSeconds(2.5));

            // Over 2.5 seconds at one poll a second, between one and four more sends are accepted;
            // an upper bound of four fails if the failed poll is repeated much faster than the
            // interval.
            Assert.InRange(session.Read(s => s.ReceivedCommands.Count(c => c == 0x20)) - polls, 1, 4);
        }

        [Fact]
        public async Task Area_text_is_checked_every_few_polls_when_metadata_is_read_less_often_than_states()
        {
            // States are read every second but metadata every two seconds, so area text is read on
            // only some of the state polls.
            var requested = new List<RequestedEvent> { new RequestedEvent { PanelEvent = PanelEvents.AreaAndPointStateChanges, IntervalInSeconds = 1, MetadataRetrievalSeconds = 2 } };
            using var session = await RefusedSession.OpenAsync(PanelState.MakeDefault(), requested);
            await ((PanelSession)session.Session).StartEventsAsync(requested);
            var learned = Hear(session, e => e is EntityTextChangedEvent { EntityTextTypes: EntityTextTypes.Area, EntityNumber: 2, EntityText: "Area 2" });
            session.Bus.Publish(new ConfigurationChangedWhisper(session.SessionId)); // learns the areas and their text
            // Area 2's text is known once this event arrives, so the edit below is a change to
            // known text.
            await learned;

            var text = Hear(session, e => e is EntityTextChangedEvent { EntityTextTypes: EntityTextTypes.Area, EntityNumber: 2, EntityText: "Stock room" });
            session.Read(s => s.Areas[1].Text = "Stock room"); // the area text CRC changes
            // The change must still arrive within the ten-second timeout although text is read
            // less often than states.
            await text;
        }

        [Fact]
        public async Task A_ConfigurationChangedWhisper_that_fails_throws_nothing_at_the_context_it_was_published_on()
        {
            using var session = await RefusedSession.OpenAsync();
            session.Read(s => s.Answers[0xC6] = PanelProtocol.NakBody(PanelProtocol.InvalidCommand)); // the subscriptions cannot be read
            // Installed only around Publish, so a failure thrown at the context Publish ran under
            // is caught by it.
            var context = new CatchingContext();

            var outer = SynchronizationContext.Current;
            // The context is current while Publish runs and restored right after, so the test's
            // own awaits do not run on CatchingContext.
            SynchronizationContext.SetSynchronizationContext(context);
            session.Bus.Publish(new ConfigurationChangedWhisper(session.SessionId));
            SynchronizationContext.SetSynchronizationContext(outer);
            // Waits until the failing command has been sent, so the failure has had a chance to
            // occur.
            await UntilAsync(() => session.Read(s => s.ReceivedCommands.Contains(0xC6)));
            // Gives the failure up to about a second more to reach the context before checking.
            for (var i = 0; i < 10 && context.Thrown.IsEmpty; i++) await Task.Delay(100);

            Assert.Empty(context.Thrown);
        }

        /// <summary>
        /// Runs what is posted to it at once and keeps what that throws, as an async void method
        /// throws its failure at the context it started on (with none, at the thread pool, which
        /// ends the process).
        /// </summary>
        private sealed class CatchingContext : SynchronizationContext
        {
            /// <summary>
            /// A ConcurrentQueue because the failure may be recorded on a thread other than the
            /// test's.
            /// </summary>
            public ConcurrentQueue<Exception> Thrown { get; } = new ConcurrentQueue<Exception>();

            /// <summary>
            /// Runs the callback on the calling thread at once instead of queuing it elsewhere.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    // Keeping the exception lets the test assert that none was thrown, instead of
                    // letting it end the process.
                    Thrown.Enqueue(e);
                }
            }
        }

        /// <summary>
        /// Checks the condition every 50 ms, up to 100 times, so about five seconds in all.
        /// </summary>
        private static async Task UntilAsync(Func<bool> done)
        {
            for (var i = 0; i < 100 && !done(); i++) await Task.Delay(50);
            // Checks again after the loop, so running out of tries fails the test rather than
            // passing silently.
            Assert.True(done());
        }
    }
}
