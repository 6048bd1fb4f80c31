// Byte layout read here (the panel stand-in answers in it):
// PanelInfoBytes: [0] product id (ProductIds); [1-4] RPS, [5-8] intrusion (automation) and
//   [9-12] execute protocol version, each as major, minor, build low byte, build high byte;
//   [13] busy flags: 0x01 RPS, 0x02 automation, 0x04 application. This is the WhatAreYou reply
//   layout that PanelCharacteristicsServiceFactory reads too.
// CommandBits: one byte per command at the index given by its CommandCodes value; bit n-1
//   (0x01 is format 1) set means the command supports format n.
// FeatureBits and PieBits: bit i (the FeatureCodes or PieCodes value) is in byte i/8, mask
//   0x80 >> (i % 8), so bit 0 is the top bit of the first byte.
// ProtocolBits are not read.
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;
using Ixdalin.FeatureBits.Dtos;

namespace Ixdalin.FeatureBits
{
    public class PanelCharacteristicsService : IPanelCharacteristicsService
    {
        private readonly PanelCharacteristicsBytes _bytes;

        public PanelCharacteristicsService(PanelCharacteristicsBytes panelCharacteristicsBytes)
        {
            _bytes = panelCharacteristicsBytes;
        }

        public IEnumerable<CommandFormat> GetSupportedFormatsForCommand(CommandCodes commandCode)
        {
            var index = (int)commandCode;
            var formats = _bytes.CommandBits != null && index < _bytes.CommandBits.Length ? _bytes.CommandBits[index] : 0;
            return Enumerable.Range(1, 8).Where(n => (formats & (1 << (n - 1))) != 0).Select(n => new CommandFormat { FormatNumber = n }).ToList();
        }

        public PanelInfo GetPanelInfo()
        {
            var b = _bytes.PanelInfoBytes;
            return new PanelInfo
            {
                ProductId = (ProductIds)b[0],
                IntrusionProtocolVersion = new IxdalinVersion(b[5], b[6], b[8] * 256 + b[7]),
                BusyWithRps = (b[13] & 0x01) == 0x01,
                BusyWithAutomation = (b[13] & 0x02) == 0x02,
                BusyWithApplication = (b[13] & 0x04) == 0x04
            };
        }

        public bool IsFeatureOn(FeatureCodes featureCode) => IsBitOn(_bytes.FeatureBits, (int)featureCode);

        public bool IsPieSupported(PieCodes pieCode) => IsBitOn(_bytes.PieBits, (int)pieCode);

        private static bool IsBitOn(byte[] bits, int bit)
        {
            return bits != null && bit / 8 < bits.Length && (bits[bit / 8] & (0x80 >> (bit % 8))) != 0;
        }
    }
}
