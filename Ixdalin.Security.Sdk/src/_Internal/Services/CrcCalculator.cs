using System.Text;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Services
{
    /// <summary>
    /// CRC-16/CCITT-FALSE (polynomial 0x1021, start 0xFFFF, no reflection, no final XOR) of the
    /// text's UTF-8 bytes, the encoding entity texts are read in.
    /// </summary>
    internal class CrcCalculator : ICrcCalculator
    {
        public int Calculate(string text)
        {
            var crc = 0xFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b << 8;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }

            return crc;
        }
    }
}
