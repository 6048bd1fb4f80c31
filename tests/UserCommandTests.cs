using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.SDK.Messages;
using Ixdalin.StandIns;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// Panel-user commands published on the bus. A user command publishes nothing when it
    /// succeeds; the user events come from the session's user check, run by RefreshUserNamesCommand.
    /// </summary>
    public class UserCommandTests
    {
        [Fact]
        public async Task AddPanelUser_adds_the_user()
        {
            using var session = await RefusedSession.OpenAsync();
            await session.PublishAndAwaitAsync(new AddPanelUserCommand(session.SessionId) { UserNumber = 5, Name = "Ann", PinCode = "4711", UserGroup = 2, AreaAuthorityLevels = Levels(3, 4, 0, 0, 0, 0, 0, 0) }, s => s.Users.Any(x => x.Number == 5));

            var heard = await session.PublishAndHearAsync<PanelUsersAddedEvent>(new RefreshUserNamesCommand(session.SessionId));

            // The refresh reports user 5 as added because the session did not yet know it.
            Assert.Contains(heard.UserSummaries, x => x.UserNumber == 5);
            var user = session.Read(s => s.Users.Single(x => x.Number == 5));
            Assert.Equal(("Ann", "4711", 2, 3, 4), (user.Name, user.Passcode, user.Group, user.AreaAuthorityLevels[1], user.AreaAuthorityLevels[2]));
        }

        [Fact]
        public async Task UpdatePanelUser_changes_the_user()
        {
            using var session = await RefusedSession.OpenAsync();
            // Area 8's level 9 is the only level that differs, so the check at index 8 shows the
            // last area is written too.
            await session.PublishAndAwaitAsync(new UpdatePanelUserCommand(session.SessionId) { UserNumber = 1, Name = "Bob", PinCode = "1357", AreaAuthorityLevels = Levels(7, 7, 7, 7, 7, 7, 7, 9) }, s => s.Users.Single(x => x.Number == 1).Name == "Bob");

            // Built by hand rather than with PublishAndHearAsync so it can filter on user 1 as
            // well as on the session; it subscribes before the refresh is published.
            var heard = session.Bus.GetEvent<PanelUserUpdatedEvent>().Where(e => e.SessionId == session.SessionId && e.PanelUserSummary.UserNumber == 1)
                .FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
            session.Bus.Publish(new RefreshUserNamesCommand(session.SessionId));

            Assert.Equal("Bob", (await heard).PanelUserSummary.Name);
            var user = session.Read(s => s.Users.Single(x => x.Number == 1));
            Assert.Equal(("1357", 7, 9), (user.Passcode, user.AreaAuthorityLevels[1], user.AreaAuthorityLevels[8]));
        }

        [Fact]
        public async Task DeletePanelUser_removes_the_user()
        {
            using var session = await RefusedSession.OpenAsync();
            // This first refresh has to come before the delete: once the session knows user 1, the
            // later refresh can report that user as deleted.
            await session.PublishAndHearAsync<PanelUsersAddedEvent>(new RefreshUserNamesCommand(session.SessionId)); // the session learns users 0 and 1
            await session.PublishAndAwaitAsync(new DeletePanelUserCommand(session.SessionId, 1), s => s.Users.All(x => x.Number != 1));

            var heard = await session.PublishAndHearAsync<PanelUserDeletedEvent>(new RefreshUserNamesCommand(session.SessionId));

            Assert.Equal(1, heard.UserNumber);
        }

        [Fact]
        public async Task GetPanelUser_gives_the_panel_user()
        {
            var state = PanelState.MakeDefault();
            var stored = state.Users.Single(x => x.Number == 1);
            // Area 2 gets level 6 while every other area keeps the default state's 2, as the level
            // list asserted below shows.
            stored.AreaAuthorityLevels[2] = 6;
            // Info bytes 2 to 5 hold the RFID, which comes back as 0x01020304, so the bytes are
            // read in big-endian order.
            new byte[] { 0x01, 0x02, 0x03, 0x04 }.CopyTo(stored.Info, 2); // the RFID
            using var session = await RefusedSession.OpenAsync(state);

            var heard = await session.PublishAndHearAsync<PanelUserInfoEvent>(new GetPanelUserCommand(session.SessionId, 1));

            Assert.Equal((1, "User 1", "2580", 0x01020304u), (heard.UserNumber, heard.Name, heard.PinCode, heard.Rfid));
            Assert.Equal(new[] { 2, 6, 2, 2, 2, 2, 2, 2 }, heard.AreaAuthorityLevels.Select(x => x.AuthorityLevel));
        }

        /// <summary>
        /// The rows are seven levels instead of eight (count out of range), eight entries with area
        /// 9 in place of area 8 (area number invalid), and level 16 in area 4 (level out of range).
        /// </summary>
        public static TheoryData<List<AreaAuthorityLevel>, ActionResults> InvalidAuthorities => new()
        {
            { Levels(1, 1, 1, 1, 1, 1, 1), ActionResults.RequestedAuthorityCountOutOfRange },
            { Levels(1, 1, 1, 1, 1, 1, 1).Append(new AreaAuthorityLevel { AreaNumber = 9, AuthorityLevel = 1 }).ToList(), ActionResults.RequestedAuthorityLevelNumberInvalid }, // no area 8
            { Levels(1, 1, 1, 16, 1, 1, 1, 1), ActionResults.RequestedAuthorityLevelOutOfRange },
        };

        [Theory]
        [MemberData(nameof(InvalidAuthorities))]
        public async Task An_invalid_area_authority_is_refused_before_any_frame(List<AreaAuthorityLevel> levels, ActionResults expected)
        {
            using var session = await RefusedSession.OpenAsync();

            var heard = await session.PublishAndHearAsync<OperationFailedEvent>(new AddPanelUserCommand(session.SessionId) { UserNumber = 5, Name = "Ann", PinCode = "4711", AreaAuthorityLevels = levels });

            Assert.Equal(("AddPanelUser", expected), (heard.Operation, heard.ActionResult));
            Assert.False(session.Read(s => s.ReceivedCommands.Contains(0x41) || s.Users.Any(x => x.Number == 5)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task A_user_the_panel_does_not_have_is_refused(bool update)
        {
            using var session = await RefusedSession.OpenAsync();
            // User 9 is missing from the default state, so both the update and the delete must
            // fail with DataOutOfRange.
            object command = update
                ? new UpdatePanelUserCommand(session.SessionId) { UserNumber = 9, Name = "Nobody", PinCode = "1", AreaAuthorityLevels = Levels(1, 1, 1, 1, 1, 1, 1, 1) }
                : new DeletePanelUserCommand(session.SessionId, 9);

            var heard = await session.PublishAndHearAsync<OperationFailedEvent>(command);

            Assert.Equal(ActionResults.DataOutOfRange, heard.ActionResult);
        }

        [Theory]
        [InlineData(9, null, ActionResults.DataOutOfRange)] // a user the panel doesn't have
        [InlineData(1, (byte)0x60, ActionResults.InvalidCommand)] // a panel that refuses the user-info request
        public async Task GetPanelUser_the_panel_refuses_is_published_as_a_failure(int userNumber, byte? refused, ActionResults expected)
        {
            var state = PanelState.MakeDefault();
            if (refused != null) state.Answers[refused.Value] = PanelProtocol.NakBody(PanelProtocol.InvalidCommand);
            using var session = await RefusedSession.OpenAsync(state);
            // The filter also passes PanelUserInfoEvent and SdkErrorEvent, so a wrong outcome
            // fails at IsType with the event's type instead of timing out.
            var failed = session.Bus.GetEvent<PanelMessageBase>()
                .Where(e => e.SessionId == session.SessionId && (e is OperationFailedEvent || e is SdkErrorEvent || e is PanelUserInfoEvent))
                .FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

            session.Bus.Publish(new GetPanelUserCommand(session.SessionId, userNumber));

            Assert.Equal(expected, Assert.IsType<OperationFailedEvent>(await failed).ActionResult);
        }

        /// <summary>
        /// One level per area, area 1 first.
        /// </summary>
        private static List<AreaAuthorityLevel> Levels(params int[] levels) =>
            levels.Select((level, i) => new AreaAuthorityLevel { AreaNumber = i + 1, AuthorityLevel = level }).ToList();

        [Fact]
        public async Task A_name_with_letters_of_two_bytes_is_written_whole_on_add_and_update()
        {
            using var session = await RefusedSession.OpenAsync();
            await session.PublishAndAwaitAsync(new AddPanelUserCommand(session.SessionId) { UserNumber = 5, Name = "Zoë", PinCode = "4711", AreaAuthorityLevels = Levels(3, 4, 0, 0, 0, 0, 0, 0) }, s => s.Users.Any(x => x.Number == 5));
            await session.PublishAndAwaitAsync(new UpdatePanelUserCommand(session.SessionId) { UserNumber = 1, Name = "Jürgen", PinCode = "1357", AreaAuthorityLevels = Levels(7, 7, 7, 7, 7, 7, 7, 9) }, s => s.Users.Single(x => x.Number == 1).Name == "Jürgen");

            var user = session.Read(s => s.Users.Single(x => x.Number == 5));
            Assert.Equal(("Zoë", 3, 4), (user.Name, user.AreaAuthorityLevels[1], user.AreaAuthorityLevels[2]));
            // The update's area-8 level still lands at index 8, so the levels written after the
            // longer name keep their places.
            Assert.Equal(9, session.Read(s => s.Users.Single(x => x.Number == 1).AreaAuthorityLevels[8]));
        }
    }
}
