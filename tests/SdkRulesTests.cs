using System.Collections.Generic;
using System.Linq;
using Ixdalin.Core;
using Ixdalin.Security.Sdk;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Operations;
using Ixdalin.Security.Sdk._Internal.Services;
using Ixdalin.Security.Sdk._Internal.Trackers;
using Ixdalin.Security.Sdk._Internal.Transport;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Xunit;

namespace Ixdalin.Tests
{
    public class SdkRulesTests
    {
        [Fact]
        public void ReplyParser_splits_standard_extended_and_batch_replies_read_together()
        {
            // The type byte 0x01 is followed by a one-byte length counting the bytes after it
            // (0xFE, 0x11, 0x22), so this reply spans 2 + 3 = 5 bytes.
            byte[] standard = { 0x01, 0x03, 0xFE, 0x11, 0x22 };                  // 1-byte length 3
            // Type 0x04 takes a two-byte big-endian length, 0x0004, covering the four bytes that
            // follow, so the reply spans 3 + 4 = 7 bytes.
            byte[] extended = { 0x04, 0x00, 0x04, 0xFE, 0x33, 0x44, 0x55 };      // 2-byte length 4
            // The length 0x0102 = 258 covers 0xFE, the count byte 0x02 and 256 data bytes; it
            // exceeds 255, so only the two-byte length can size this reply, which spans 261 bytes.
            byte[] batch = new byte[] { 0x03, 0x01, 0x02, 0xFE, 0x02 }           // 2-byte length 258
                .Concat(Enumerable.Range(0, 256).Select(i => (byte)i)).ToArray();

            // All three replies sit back to back in one buffer, so the parser has to find each
            // boundary from the type byte and that type's length width.
            List<byte[]> replies = ReplyParser.Parse(standard.Concat(extended).Concat(batch).ToArray());

            // Each reply comes back byte for byte as given, header included, so the parser strips
            // nothing.
            Assert.Equal(3, replies.Count);
            Assert.Equal(standard, replies[0]);
            Assert.Equal(extended, replies[1]);
            Assert.Equal(batch, replies[2]);
        }

        // commandType, reply, expected ActionResult, expected NumberOfResponses (null: not checked), expected data
        [Theory]
        // standard ACK: Success, one response, data after the 3-byte header
        [InlineData(0x01, new byte[] { 0x01, 0x04, 0xFC, 0xAA, 0xBB }, (int)ActionResults.Success, 1, new byte[] { 0xAA, 0xBB })]
        // NAK with one reason byte: that byte is the result, no responses
        [InlineData(0x01, new byte[] { 0x01, 0x02, 0xFD, 0x06 }, (int)ActionResults.NoAuthority, 0, new byte[] { 0x06 })]
        // NAK without a reason: PanelRejected
        [InlineData(0x01, new byte[] { 0x01, 0x01, 0xFD }, (int)ActionResults.PanelRejected, 0, new byte[0])]
        // reply of another type (event 0x02) than the standard command: UnexpectedReplyType wins over the NAK
        [InlineData(0x01, new byte[] { 0x02, 0x02, 0xFD, 0x06 }, (int)ActionResults.UnexpectedReplyType, 0, new byte[] { 0x06 })]
        // batch: 2-byte length, count byte at 4, data from byte 5
        [InlineData(0x03, new byte[] { 0x03, 0x00, 0x05, 0xFE, 0x02, 0xAA, 0xBB }, (int)ActionResults.Success, 2, new byte[] { 0xAA, 0xBB })]
        // extended: 2-byte length, no count byte, data from byte 4
        [InlineData(0x04, new byte[] { 0x04, 0x00, 0x03, 0xFE, 0xAA, 0xBB }, (int)ActionResults.Success, null, new byte[] { 0xAA, 0xBB })]
        public void Command_decodes_the_reply_header(byte commandType, byte[] reply, int expectedResult, int? expectedResponses, byte[] expectedData)
        {
            // Setting only ReplyBytes is enough to produce ActionResult, ReplyData and
            // NumberOfResponses, so all three are decoded from the reply and the command type.
            var command = new Command("test", (CommandTypes)commandType, 1) { ReplyBytes = reply };

            Assert.Equal((ActionResults)expectedResult, command.ActionResult);
            Assert.Equal(expectedData, command.ReplyData);
            // The extended row passes null, since extended replies carry no count byte to check.
            if (expectedResponses.HasValue)
            {
                Assert.Equal(expectedResponses.Value, command.NumberOfResponses);
            }
        }

        [Fact]
        public void IxdalinVersion_orders_major_then_minor_then_build()
        {
            // Comparisons go major first, then minor, then build, so a single higher place
            // outweighs every lower one.
            var v = new IxdalinVersion(2, 1, 5);

            Assert.True(new IxdalinVersion(3, 0, 0) > v);    // major beats a lower minor and build
            Assert.True(new IxdalinVersion(2, 2, 0) > v);    // minor beats a lower build
            Assert.True(new IxdalinVersion(2, 1, 4) < v);    // build decides last
            Assert.True(new IxdalinVersion(1, 9, 9) < v);
            Assert.True(new IxdalinVersion(2, 1, 5) == v);
            Assert.True(new IxdalinVersion(2, 1, 5) >= v);
            Assert.False(new IxdalinVersion(2, 0, 9) >= v);
            Assert.True(new IxdalinVersion(2, 5, 1) != v);   // same digits, other places
        }

        [Fact]
        public void Tracker_output_changeset_reports_added_removed_and_changed()
        {
            // The first call seeds the tracker with outputs 1 to 3; the second call's changeset is
            // measured against that.
            var tracker = new Tracker(new SessionInfoProvider(new SessionInfo(42), null));
            tracker.DetermineChangedOutputStates(
                new List<int> { 1, 2, 3 },
                new List<OutputState> { new OutputState(1, false), new OutputState(2, false), new OutputState(3, true) });

            var changeset = tracker.DetermineChangedOutputStates(
                new List<int> { 2, 3, 4 },
                new List<OutputState> { new OutputState(2, true), new OutputState(3, true), new OutputState(4, false) });

            // Output 1 is in the first list and missing from the second, 4 appears only in the
            // second, 2 goes from off to on, and 3 stays on.
            Assert.Equal(new[] { 1 }, changeset.RemovedOutputNumbers);
            Assert.Equal(new[] { 4 }, changeset.NewOutputs.Select(x => x.Number));
            var changed = Assert.Single(changeset.ChangedOutputStates);   // 3 unchanged, so not reported
            Assert.Equal(2, changed.Number);
            Assert.True(changed.IsOn);
            // After the call the tracker holds the second list, so each call replaces the baseline
            // the next one compares against.
            Assert.Equal(new[] { 2, 3, 4 }, tracker.GetConfiguredOutputNumbers());
        }

        [Fact]
        public void PanelInitiatedEventParser_sizes_a_live_log_entry_by_its_two_byte_length()
        {
            // live log entry: 25-byte header whose bytes 23-24 give a text length of 0x0105 = 261
            var entry = new byte[25 + 261];
            // 0x01 then 0x05 read big-endian give 0x0105 = 261; a single byte could not express
            // this length.
            entry[23] = 0x01;
            entry[24] = 0x05;
            for (var i = 25; i < entry.Length; i++) entry[i] = (byte)'A';
            byte[] point = { 0x00, 0x03, 0x02 };
            // The message holds two groups: type 2 with the log entry and type 7 with the
            // three-byte point entry, as the assertions below expect.
            var message = new byte[] { 0x02, 0x00, 0x00, 0x02, 0x01 }.Concat(entry).Concat(new byte[] { 0x07, 0x01 }).Concat(point).ToArray();

            var groups = new PanelInitiatedEventParser().ParsePanelInitiatedMessage(message);

            Assert.Equal(new[] { 2, 7 }, groups.Select(g => g.PanelInitiatedEventType.Id));
            // The entry comes back whole, all 286 bytes, so the parser read both length bytes
            // before moving on to the type 7 group.
            Assert.Equal(entry, Assert.Single(groups[0].Entries));
            Assert.Equal(point, Assert.Single(groups[1].Entries));
        }

        [Fact]
        public void Alarm_state_changes_and_bell_operations_are_equal_by_their_lists_content()
        {
            var alarm = new Alarm { AlarmType = AlarmTypes.BurglaryAlarm, ItemType = AlarmEventDetailTypes.Point, ItemNumber = 2 };
            AreaAlarmStateChange Change() => new AreaAlarmStateChange { AreaNumber = 1, PreviousAreaAlarmState = new List<Alarm>(), NewAreaAlarmState = new List<Alarm> { alarm } };
            // Two separately built but equal changes collapse to one under Distinct, so equality
            // and hashing compare the lists' contents, not their references.
            Assert.Single(new[] { Change(), Change() }.Distinct());

            // Two separate lists holding the same areas make the operations equal.
            Assert.Equal(new SilenceBellsOperation { AreaNumberList = new List<int> { 1, 2 } }, new SilenceBellsOperation { AreaNumberList = new List<int> { 1, 2 } });
            // areas 1,0 and 0,31 hash alike, yet are other areas
            Assert.NotEqual(new SilenceBellsOperation { AreaNumberList = new List<int> { 1, 0 } }, new SilenceBellsOperation { AreaNumberList = new List<int> { 0, 31 } });
        }
    }
}
