// Stand-in for a panel (a device), used by tests and the example: reads command frames and
// answers each from the in-memory panel.
//
// Frames (both ways): byte 0 is the type (0x01 standard, 0x02 event, 0x03 batch, 0x04 extended),
// then the length: 1 byte for standard, 2 bytes big-endian for batch and extended. The length
// counts every byte after itself.
// Command: standard 01 len code data..., extended 04 lenHi lenLo code data...,
// batch 03 lenHi lenLo count, then per command len code data... (a standard frame without its 0x01).
// Reply: the command's type and length, then the response type (0xFC ACK, 0xFD NAK with an
// optional reason byte, 0xFE data), then the data; a batch reply has the count after the response
// type, then per command len response-type data...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.StandIns
{
    public partial class PanelProtocol
    {
        public const byte Standard = 0x01, Batch = 0x03, Extended = 0x04;
        public const byte Ack = 0xFC, Nak = 0xFD, Data = 0xFE;

        // NAK reasons (the panel's codes in ActionResults).
        public const byte InvalidLengthSize = 0x02, InvalidCommand = 0x03, DataOutOfRange = 0x05, CannotArmPanel = 0x08,
            UnsupportedFormatVersion = 0x0E, ProtocolLoginFailed = 0xF3;

        // Login results in a data reply (the SDK's login decoder: 0x00 access granted).
        public const byte AccessGranted = 0x00;

        private readonly Dictionary<byte, Func<byte[], byte[]>> _standardCommands;
        private readonly Dictionary<byte, Func<byte[], byte[]>> _extendedCommands;

        public PanelProtocol(PanelState state)
        {
            State = state;
            // Command code → handler taking the bytes after the code and returning the reply body
            // (response type, then data).
            _standardCommands = new Dictionary<byte, Func<byte[], byte[]>>
            {
                [0x01] = WhatAreYou,
                [0x05] = TerminateSession,
                [0x06] = Login,
                [0x12] = PanelTime,
                [0x24] = data => ConfiguredItems(State.Areas.Select(x => x.Number)),
                [0x2B] = data => ConfiguredItems(State.Doors.Select(x => x.Number)),
                [0x30] = data => ConfiguredItems(State.Outputs.Select(x => x.Number)),
                [0x35] = data => ConfiguredItems(State.Points.Select(x => x.Number)),
                [0x56] = data => ConfiguredItems(State.Cameras.Select(x => x.Number)),
            };
            _extendedCommands = new Dictionary<byte, Func<byte[], byte[]>>();
            AddAreaCommands();
            AddEntityCommands();
            AddUserCommands();
            AddEventCommands();
            AddMonitorCommands();
        }

        // The commands of each kind, each kind in a file of its own.
        partial void AddAreaCommands();
        partial void AddEntityCommands();
        partial void AddUserCommands();
        partial void AddEventCommands();
        partial void AddMonitorCommands();

        public PanelState State { get; }

        public byte[] Answer(byte[] frame)
        {
            lock (State)
            {
                switch (frame[0])
                {
                    case Standard:
                        return MakeFrame(Standard, Dispatch(_standardCommands, frame.Skip(2).ToArray()));
                    case Extended:
                        return MakeFrame(Extended, Dispatch(_extendedCommands, frame.Skip(3).ToArray()));
                    case Batch:
                        return AnswerBatch(frame);
                    default:
                        return MakeFrame(frame[0], NakBody(InvalidCommand));
                }
            }
        }

        private byte[] AnswerBatch(byte[] frame)
        {
            var count = frame[3];
            var replies = new List<byte>();
            var index = 4;
            for (var i = 0; i < count; i++)
            {
                var length = frame[index];
                var body = Dispatch(_standardCommands, frame.Skip(index + 1).Take(length).ToArray());
                replies.Add((byte)body.Length);
                replies.AddRange(body);
                index += length + 1;
            }

            return MakeFrame(Batch, new[] { Data, count }.Concat(replies).ToArray());
        }

        private byte[] Dispatch(Dictionary<byte, Func<byte[], byte[]>> commands, byte[] codeAndData)
        {
            if (codeAndData.Length == 0)
            {
                return NakBody(InvalidLengthSize);
            }

            State.ReceivedCommands.Add(codeAndData[0]);
            if (State.Answers.TryGetValue(codeAndData[0], out var answer))
            {
                return answer;
            }

            return commands.TryGetValue(codeAndData[0], out var handler)
                ? handler(codeAndData.Skip(1).ToArray())
                : NakBody(InvalidCommand);
        }

        /// <summary>
        /// How long to hold the answer to this frame (see PanelState.AnswerDelays); the hold is
        /// used up by it.
        /// </summary>
        public TimeSpan TakeAnswerDelay(byte[] frame)
        {
            lock (State)
            {
                return frame[0] == Standard && State.AnswerDelays.Remove(frame[2], out var delay) ? delay : TimeSpan.Zero;
            }
        }

        #region Commands
        /// <summary>
        /// 01 02 01 format. Format 2: the panel info (product, the RPS, automation and execute
        /// protocol versions, busy flags). Format 7: five sections, each a length byte then its
        /// bytes: panel info, command bits, protocol bits, feature bits, PIE bits.
        /// </summary>
        private byte[] WhatAreYou(byte[] data)
        {
            if (data.Length != 1 || !State.WhatAreYouFormats.Contains(data[0]))
            {
                return NakBody(UnsupportedFormatVersion);
            }

            switch (data[0])
            {
                case 2:
                    return new[] { Data }.Concat(PanelInfo()).ToArray();
                case 7:
                    return new[] { Data }
                        .Concat(Section(PanelInfo()))
                        .Concat(Section(CommandBits()))
                        .Concat(Section(new byte[0])) // protocol bits: the SDK reads none
                        .Concat(Section(Bits(State.Features.Select(x => (int)x))))
                        .Concat(Section(Bits(State.Pies.Select(x => (int)x))))
                        .ToArray();
                default:
                    return NakBody(UnsupportedFormatVersion);
            }
        }

        /// <summary>
        /// 01 01 05: ends the session; answered with an ACK.
        /// </summary>
        private byte[] TerminateSession(byte[] data)
        {
            State.SessionTerminated = true;
            State.LoggedInAs = null;
            return new[] { Ack };
        }

        /// <summary>
        /// 01 len 06 user passcode... 00 (the SDK ends the passcode with one 0x00). The right
        /// passcode gets a data reply 0x00 (access granted); a wrong one a NAK with
        /// ProtocolLoginFailed.
        /// </summary>
        private byte[] Login(byte[] data)
        {
            if (data.Length < 1)
            {
                return NakBody(InvalidLengthSize);
            }

            var passcode = data.Skip(1).TakeWhile(b => b != 0x00);
            if (!passcode.SequenceEqual(State.Passcode.Select(c => (byte)c)))
            {
                State.RefusedLogins++;
                return NakBody(ProtocolLoginFailed);
            }

            State.LoggedInAs = (Mode2ConnectionUsers)data[0];
            return new[] { Data, AccessGranted };
        }

        /// <summary>
        /// 01 01 12: the panel's clock as month, day, year - 2000, hour, minute.
        /// </summary>
        private byte[] PanelTime(byte[] data)
        {
            var now = State.Clock;
            return new[] { Data, (byte)now.Month, (byte)now.Day, (byte)(now.Year - 2000), (byte)now.Hour, (byte)now.Minute };
        }

        /// <summary>
        /// 01 01 code: a bitmap of the configured item numbers, item n at bit n-1 (see Bits).
        /// </summary>
        private static byte[] ConfiguredItems(IEnumerable<int> numbers) =>
            new[] { Data }.Concat(Bits(numbers.Select(n => n - 1))).ToArray();
        #endregion Commands

        /// <summary>
        /// Product, three versions, busy flags: the 14 bytes of WhatAreYou format 2.
        /// </summary>
        private byte[] PanelInfo()
        {
            var busy = (State.BusyWithRps ? 0x01 : 0) | (State.BusyWithAutomation ? 0x02 : 0) | (State.BusyWithApplication ? 0x04 : 0);
            return new[] { (byte)State.Product }
                .Concat(VersionBytes(State.RpsProtocolVersion))
                .Concat(VersionBytes(State.AutomationProtocolVersion))
                .Concat(VersionBytes(State.ExecuteProtocolVersion))
                .Concat(new[] { (byte)busy })
                .ToArray();
        }

        /// <summary>
        /// One byte per command code; bit n-1 set means the command supports format n.
        /// </summary>
        private byte[] CommandBits()
        {
            var bits = new byte[State.CommandFormats.Keys.Select(x => (int)x + 1).DefaultIfEmpty(0).Max()];
            foreach (var command in State.CommandFormats)
            {
                bits[(int)command.Key] = (byte)command.Value.Aggregate(0, (total, format) => total | 1 << (format - 1));
            }

            return bits;
        }

        /// <summary>
        /// Bit i in byte i/8 under mask 0x80 >> (i % 8), so bit 0 is the top bit of the first
        /// byte; at least one byte.
        /// </summary>
        private static byte[] Bits(IEnumerable<int> bitNumbers)
        {
            var list = bitNumbers.ToList();
            var bits = new byte[Math.Max(1, list.Select(i => i / 8 + 1).DefaultIfEmpty(0).Max())];
            foreach (var i in list)
            {
                bits[i / 8] |= (byte)(0x80 >> (i % 8));
            }

            return bits;
        }

        private static byte[] Section(byte[] bytes) => new[] { (byte)bytes.Length }.Concat(bytes).ToArray();


        public static byte[] NakBody(byte reason) => new[] { Nak, reason };

        private static byte[] VersionBytes(IxdalinVersion version) =>
            new[] { (byte)version.Major, (byte)version.Minor, (byte)(version.Build % 256), (byte)(version.Build / 256) };

        private static int LengthSize(byte type) => type == Batch || type == Extended ? 2 : 1;

        public static byte[] MakeFrame(byte type, byte[] body)
        {
            var header = LengthSize(type) == 2
                ? new[] { type, (byte)(body.Length / 256), (byte)(body.Length % 256) }
                : new[] { type, (byte)body.Length };
            return header.Concat(body).ToArray();
        }

        /// <summary>
        /// Reads one whole frame, or returns null when the stream ends first.
        /// </summary>
        public static async Task<byte[]> ReadFrameAsync(Stream stream, CancellationToken cancellationToken)
        {
            var type = await ReadExactlyAsync(stream, 1, cancellationToken);
            if (type == null) return null;
            var lengthBytes = await ReadExactlyAsync(stream, LengthSize(type[0]), cancellationToken);
            if (lengthBytes == null) return null;
            var length = lengthBytes.Aggregate(0, (total, b) => total * 256 + b);
            var body = await ReadExactlyAsync(stream, length, cancellationToken);
            if (body == null) return null;
            return type.Concat(lengthBytes).Concat(body).ToArray();
        }

        private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count, CancellationToken cancellationToken)
        {
            var buffer = new byte[count];
            try
            {
                await stream.ReadExactlyAsync(buffer, 0, count, cancellationToken);
            }
            catch (EndOfStreamException)
            {
                return null;
            }

            return buffer;
        }
    }
}
