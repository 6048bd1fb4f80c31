using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Messages;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// Commands published on the bus, on a session that goes on after its refused connect.
    /// </summary>
    public class PanelCommandTests
    {
        [Fact]
        public async Task GetPanelTime_gives_the_panel_clock()
        {
            var state = Ixdalin.StandIns.PanelState.MakeDefault();
            state.Clock = new DateTime(2026, 3, 4, 5, 6, 0);
            using var session = await RefusedSession.OpenAsync(state);

            var heard = await session.PublishAndHearAsync<PanelTimeEvent>(new GetPanelTimeCommand(session.SessionId));

            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 0), heard.PanelTime);
        }
    }
}
