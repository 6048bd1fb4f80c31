/*
 * Converts between one-based numbers and a bit-packed byte form, and turns panel-initiated event
 * codes into readable names. ToByteArray sizes an array from the largest number, then uses
 * GetByteBitmaskForOffset to set one bit per number, most significant bit first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Security.Sdk._Internal.AutoMapping
{
    internal static class IntExtensions
    {
        public static byte[] ToByteArray(this List<int> intList)
        {
            // An empty list yields a single zero byte rather than an empty array.
            if (intList.Count == 0) return new byte[1];

            // For a largest number of 17: (17-1)/8+1 = 3 bytes, which holds bits 1 through 24.
            var maxSize = ((intList.Max() - 1) / 8) + 1; // ((m-1)/n)+1 = number of groups of size n required when m is known
            var byteArray = new byte[maxSize];

            foreach (var number in intList)
            {
                int byteNumber;
                byte bitmask;
                GetByteBitmaskForOffset(number, out byteNumber, out bitmask);

                // OR-ing keeps bits already set, so duplicate numbers leave the result unchanged.
                byteArray[byteNumber] = (byte) (byteArray[byteNumber] | bitmask);
            }

            return byteArray;
        }

        /// <summary>
        /// Maps a one-based offset to a byte index and a mask, where offset 1 is the high bit 0x80
        /// of byte 0; offset 10 becomes zero-based 9, giving byte 1 and mask 0x40.
        /// </summary>
        public static void GetByteBitmaskForOffset(int offset, out int byteNumber, out byte bitmask)
        {
            // Zero or negative offsets throw, since numbering starts at 1.
            if (offset <= 0)
                throw new ArgumentException("offset must be 1 or larger (one-based offset)", nameof(offset));

            var zeroBasedOffset = offset - 1; //yes, yes. Pretend they only sent in zero-based offsets.
            byteNumber = zeroBasedOffset / 8;
            bitmask = 0x00;

            switch (zeroBasedOffset % 8)
            {
                case 0:
                    bitmask = 0x80;
                    break;
                case 1:
                    bitmask = 0x40;
                    break;
                case 2:
                    bitmask = 0x20;
                    break;
                case 3:
                    bitmask = 0x10;
                    break;
                case 4:
                    bitmask = 0x08;
                    break;
                case 5:
                    bitmask = 0x04;
                    break;
                case 6:
                    bitmask = 0x02;
                    break;
                case 7:
                    bitmask = 0x01;
                    break;
                // Unreachable, because the offset is non-negative here and the remainder is always
                // 0 to 7.
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns a readable name for codes 0 to 9 and a message quoting the code for any other
        /// value.
        /// </summary>
        public static string ToPanelInitiatedEventDescription(this int code)
        {
            switch (code)
            {
                case 0:
                    return "Confidence Messages";
                case 1:
                    return "Alarm Memory Summary State";
                case 2:
                    return "Event Log Entries";
                case 3:
                    return "Configuration Change State";
                case 4:
                    return "Area On/Off State";
                case 5:
                    return "Area Ready State";
                case 6:
                    return "Output State";
                case 7:
                    return "Point State";
                case 8:
                    return "Door State";
                case 9:
                    return "Request Walk Test Type";
                default:
                    return $"Unexpected code {code}";
            }
        }
    }
}
