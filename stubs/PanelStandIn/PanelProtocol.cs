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

namespace Ixdalin.StandIns
{
    public class PanelProtocol
    {
        public const byte Standard = 0x01, Batch = 0x03, Extended = 0x04;
        public const byte Ack = 0xFC, Nak = 0xFD, Data = 0xFE;

        // NAK reasons (the panel's codes in ActionResults).
        public const byte InvalidLengthSize = 0x02, InvalidCommand = 0x03, UnsupportedFormatVersion = 0x0E;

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
            };
            _extendedCommands = new Dictionary<byte, Func<byte[], byte[]>>();
        }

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

        private static byte[] Dispatch(Dictionary<byte, Func<byte[], byte[]>> commands, byte[] codeAndData)
        {
            if (codeAndData.Length == 0)
            {
                return NakBody(InvalidLengthSize);
            }

            return commands.TryGetValue(codeAndData[0], out var handler)
                ? handler(codeAndData.Skip(1).ToArray())
                : NakBody(InvalidCommand);
        }

        #region Commands
        /// <summary>
        /// Format 2: product, the RPS, automation and execute protocol versions, busy flags.
        /// </summary>
        private byte[] WhatAreYou(byte[] data)
        {
            if (data.Length != 1 || data[0] != 0x02)
            {
                return NakBody(UnsupportedFormatVersion);
            }

            return new[] { Data, (byte)State.Product }
                .Concat(VersionBytes(State.RpsProtocolVersion))
                .Concat(VersionBytes(State.AutomationProtocolVersion))
                .Concat(VersionBytes(State.ExecuteProtocolVersion))
                .Concat(new byte[] { 0x00 })
                .ToArray();
        }
        #endregion Commands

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
