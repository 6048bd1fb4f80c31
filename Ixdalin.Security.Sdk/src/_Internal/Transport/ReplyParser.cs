using System.Collections.Generic;
using System.Linq;
using Ixdalin.Security.Sdk._Internal.Commands;

namespace Ixdalin.Security.Sdk._Internal.Transport
{
    /// <summary>
    /// Splits one read into replies. Each reply is a type byte then its length: one byte for
    /// 0x01, counting the bytes after it; two bytes, high first, for 0x03 batch and 0x04
    /// extended, counting the bytes after them.
    /// </summary>
    internal static class ReplyParser
    {
        public static List<byte[]> Parse(byte[] receivedBytes)
        {
            var replies = new List<byte[]>();
            var index = 0;
            while (index < receivedBytes.Length)
            {
                var frameLength = receivedBytes[index] == (byte)CommandTypes.Standard
                    ? 2 + (index + 1 < receivedBytes.Length ? receivedBytes[index + 1] : 0)
                    : 3 + (index + 2 < receivedBytes.Length ? receivedBytes[index + 1] * 256 + receivedBytes[index + 2] : 0);
                replies.Add(receivedBytes.Skip(index).Take(frameLength).ToArray());
                index += frameLength;
            }

            return replies;
        }
    }
}
