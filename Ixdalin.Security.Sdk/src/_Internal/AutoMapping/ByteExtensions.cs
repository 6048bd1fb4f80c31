using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.AutoMapping
{
    internal static class ByteExtensions
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ByteExtensions).FullName);

        #region new stuff

        /// <summary>
        ///     Turns the input byte array into a string formatted like this: [DA][6F][00]
        /// </summary>
        public static string ToFormattedString(this IEnumerable<byte> byteArray)
        {
            var sb = new StringBuilder();
            foreach (var b in byteArray) sb.AppendFormat("[{0:X2}]", b);
            return sb.ToString();
        }

        /// <summary>
        ///     Creates a list of 1-based indexes where the bit is on (is a 1).
        /// </summary>
        /// <param name="byteArray"></param>
        public static List<int> ToIntList(this byte[] byteArray)
        {
            var intList = new List<int>();

            for (var byteIndex = 0; byteIndex < byteArray.Length; byteIndex++)
            {
                if ((byteArray[byteIndex] & 0x80) == 0x80) intList.Add((byteIndex * 8) + 1);
                if ((byteArray[byteIndex] & 0x40) == 0x40) intList.Add((byteIndex * 8) + 2);
                if ((byteArray[byteIndex] & 0x20) == 0x20) intList.Add((byteIndex * 8) + 3);
                if ((byteArray[byteIndex] & 0x10) == 0x10) intList.Add((byteIndex * 8) + 4);
                if ((byteArray[byteIndex] & 0x08) == 0x08) intList.Add((byteIndex * 8) + 5);
                if ((byteArray[byteIndex] & 0x04) == 0x04) intList.Add((byteIndex * 8) + 6);
                if ((byteArray[byteIndex] & 0x02) == 0x02) intList.Add((byteIndex * 8) + 7);
                if ((byteArray[byteIndex] & 0x01) == 0x01) intList.Add((byteIndex * 8) + 8);
            }

            return intList;
        }

        /// <summary>
        ///     Creates a list of indexes where the bit is on (is a 1).
        /// </summary>
        /// <param name="data"></param>
        /// <param name="baseNumber">What number is the first index? Optional, defaults to 1.</param>
        public static List<int> PositiveIndexes(this BitArray data, int baseNumber = 1)
        {
            var trues = new List<int>();
            var intArray = new int[(data.Length + 31) / 32];
            data.CopyTo(intArray, 0);

            // intArray is a array of 32-bit (4-byte) segments. 
            // Each segment represents 32 "bits"/booleans in the original BitArray class.
            void addTruesInIntToList(int wholeArrayOffset, int eachIntBitMask)
            {
                for (var bl = 0; bl < 32; bl++)
                {
                    // Inside each int, bit 0 is the lowest index. With baseNumber 1, bit 3 of
                    // block 1 gives 32 + 3 + 1 = 36.
                    if ((eachIntBitMask & (1 << bl)) != 0) trues.Add((wholeArrayOffset * 32) + bl + baseNumber);
                }
            }

            for (var blockNumber = 0; blockNumber < intArray.Length; blockNumber++)
            {
                var intFromArray = intArray[blockNumber];
                // Skips all-zero blocks, which cannot hold any true bit.
                if (intFromArray != 0x00)
                {
                    addTruesInIntToList(blockNumber, intFromArray);
                }
            }

            return trues.ToList();
        }

        #endregion

        /// <summary>
        /// Reversing the bytes and then every bit turns BitArray's low-bit-first order into
        /// high-bit-first, so index 0 is the top bit of the first byte.
        /// </summary>
        internal static BitArray ToReverseBitArray(this byte[] bytes)
        {
            var bitarray = new BitArray(bytes.Reverse().ToArray());

            //from http://stackoverflow.com/questions/14304321/bitarray-reverse-method-in-c-sharp
            // We count backwards down the array and set the values for the opposite indexes
            var length = bitarray.Length;
            // Swapping only up to the midpoint makes each pair swap once; a full pass would swap
            // everything back.
            var mid = length / 2;

            for (var i = 0; i < mid; i++)
            {
                var bit = bitarray[i];
                bitarray[i] = bitarray[length - i - 1];
                bitarray[length - i - 1] = bit;
            }

            return bitarray;
        }

        /// <summary>
        /// Bit 1 is the high-order bit and bit 8 the low-order bit, the same numbering as SetBitOn.
        /// </summary>
        public static bool IsBitOn(this byte b, int bitNumber)
        {
            // The non-short-circuit | still gives the correct range test, since both sides are
            // plain comparisons.
            if (bitNumber < 1 | bitNumber > 8)
                throw new ArgumentOutOfRangeException(nameof(bitNumber), "Bit number must be 1 to 8");

            var shiftValue = GetShiftValue(bitNumber);

            return (b & (1 << shiftValue)) > 0;
        }

        /// <summary>
        ///     Sets the bit to 1 (on). Bit 1 is the high-order bit and bit 8 is the low-order bit.
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitNumber"></param>
        /// <returns></returns>
        public static byte SetBitOn(this byte b, int bitNumber)
        {
            if (bitNumber < 1 | bitNumber > 8)
                throw new ArgumentOutOfRangeException(nameof(bitNumber), "Bit number must be 1 to 8");

            var shiftValue = GetShiftValue(bitNumber);

            return (byte) (b | (1 << shiftValue));
        }

        /// <summary>
        ///     Sets the bit to 0 (off). Bit 1 is the high-order bit and bit 8 is the low-order bit.
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitNumber"></param>
        public static byte SetBitOff(this byte b, int bitNumber)
        {
            if (bitNumber < 1 | bitNumber > 8)
                throw new ArgumentOutOfRangeException(nameof(bitNumber), "Bit number must be 1 to 8");

            var shiftValue = GetShiftValue(bitNumber);

            return (byte) (b & ~(1 << shiftValue));
        }

        /// <summary>
        /// Maps bit number 1..8 to shift 7..0: 8 - n written differently. Example: 1 + (1 - 4) * -2
        /// = 7, so bit 1 selects 0x80.
        /// </summary>
        private static int GetShiftValue(int bitNumber)
        {
            return bitNumber + ((bitNumber - 4) * -2);
        }

        /// <summary>
        /// Mirrors the bits, so 0x01 becomes 0x80 and 0xC0 becomes 0x03.
        /// </summary>
        internal static byte ReverseBits(this byte b)
        {
            byte newValue = 0;

            //we will take the bit mask representing the high-order bit,
            // and move it ("reversal") one place to the right until we get to the low-order bit.
            for (byte bitMask = 0x80; bitMask > 0; bitMask >>= 1)
            {
                // take one step to the right to prepare for both the old and new value.
                newValue >>= 1;

                //turn on the bit  (with a bitwise or operation) if the high bit is on
                if ((b & bitMask) != 0x00) newValue |= 0x80;
            }

            return newValue;
        }


        /// <summary>
        /// Order matters: when several flags are set, the earliest check wins, so Inactive beats
        /// Missing and Missing beats Learn.
        /// </summary>
        internal static DoorModes ToDoorMode(this byte statusByte)
        {
            DoorModes doorMode;
            if ((statusByte & 0x08) == 0x08) // 0000 1000
                doorMode = DoorModes.Inactive;
            else if ((statusByte & 0x04) == 0x04) // 0000 0100
                doorMode = DoorModes.Missing;
            else if ((statusByte & 0x20) == 0x20) // 0010 0000
                doorMode = DoorModes.Learn;
            else if ((statusByte & 0x40) == 0x40) // 0100 0000
                doorMode = DoorModes.Secure;
            else if ((statusByte & 0x80) == 0x80) // 1000 0000
                doorMode = DoorModes.Unlocked;
            else if ((statusByte & 0x02) == 0x02) // 0000 0010
                doorMode = DoorModes.Cycling;
            else if (statusByte == 0x00) // 0000 0000
                doorMode = DoorModes.Locked;
            else
                doorMode = DoorModes.Missing;

            return doorMode;
        }

        /// <summary>
        /// Reads four bytes: 6-bit year offset from 2010, 4-bit month and 5-bit day both
        /// zero-based, 5-bit hour, 6-bit minute. Seconds are always 0.
        /// </summary>
        public static DateTime ToDateTime(this byte[] packedTimestamp)
        {
            // Year spans the low 2 bits of byte 0 and the high nibble of byte 1. Example: 0x01,
            // 0x23 gives 2010 + 0x12 = 2028, month 4.
            var year = 2010 + (((packedTimestamp[0] & 0x03) << 4) | ((packedTimestamp[1] & 0xf0) >> 4));
            var month = 1 + (packedTimestamp[1] & 0x0f);
            var day = 1 + ((packedTimestamp[2] & 0xf8) >> 3);
            var hour = ((packedTimestamp[2] & 0x07) << 2) | ((packedTimestamp[3] & 0xC0) >> 6);
            var minute = packedTimestamp[3] & 0x3f;
            // second skipped

            try
            {
                return new DateTime(year, month, day, hour, minute, 0);
            }
            catch (Exception)
            {
                Log.Error($"Could not decode time: {year}/{month}/{day} {hour}:{minute}");
                // An impossible date, such as month 13 or day 31 in April, is logged and replaced
                // with the local current time rather than thrown.
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Big-endian, keeping the lowest numberOfBytes bytes. Example: 0x00012345 with 3 bytes
        /// gives 01 23 45. Higher bytes are dropped silently.
        /// </summary>
        public static byte[] MakeByteArray(this uint value, int numberOfBytes)
        {
            var longIntArray = BitConverter.GetBytes(value);
            // Reversing on little-endian hosts makes the output big-endian on every platform.
            if (BitConverter.IsLittleEndian) Array.Reverse(longIntArray);

            // make 4-byte array into expected length
            return
                longIntArray.Skip(longIntArray.Length - numberOfBytes).Take(numberOfBytes)
                    .ToArray();
        }

        /// <summary>
        /// Same as the uint overload, starting from eight bytes.
        /// </summary>
        public static byte[] MakeByteArray(this ulong value, int numberOfBytes)
        {
            var longIntArray = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian) Array.Reverse(longIntArray);

            // make 8-byte array into expected length
            return longIntArray.Skip(longIntArray.Length - numberOfBytes).Take(numberOfBytes).ToArray();
        }
    }
}
