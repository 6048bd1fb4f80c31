/*
 * Wraps a three-byte panel firmware revision and formats it as version.revision. The first byte is
 * the version number; the second and third form a big-endian 16-bit revision. The constructor
 * rejects any length other than three, and equality and hashing compare the bytes themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class PanelFirmwareVersion : IEquatable<PanelFirmwareVersion>
    {
        /// <summary>
        /// ToArray copies the input, so later changes to the caller's collection do not affect this
        /// instance; a null argument makes ToArray throw an ArgumentNullException before the length
        /// check runs.
        /// </summary>
        public PanelFirmwareVersion(IEnumerable<byte> firmwareVersion)
        {
            _firmwareVersion = firmwareVersion.ToArray();
            if (_firmwareVersion.Length != 3)
            {
                throw new ArgumentException("Firmware Revision should be 3 bytes", nameof(firmwareVersion));
            }
        }

        private readonly byte[] _firmwareVersion;

        public string VersionNumber => _firmwareVersion[0].ToString(CultureInfo.InvariantCulture);
        public string Revision
        {
            get
            {
                // High byte times 256 plus low byte: bytes {7, 1, 2} give 1 * 256 + 2 = 258, so
                // ToString yields "7.258".
                var revision = _firmwareVersion[1] * 256 + _firmwareVersion[2];
                // The 00 format pads to at least two digits, so a revision of 5 prints as "05"
                // while 258 stays "258".
                return $"{revision:00}";
            }
        }

        public bool Equals(PanelFirmwareVersion other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return other._firmwareVersion.SequenceEqual(_firmwareVersion);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact type, so a subclass instance is never equal to a
            // PanelFirmwareVersion.
            if (obj.GetType() != typeof(PanelFirmwareVersion))
            {
                return false;
            }
            return Equals((PanelFirmwareVersion)obj);
        }

        public override int GetHashCode()
        {
            // Seeds with 17 and applies hash * 31 + byte for each byte in order; bytes {7, 1, 2}
            // give 17 * 31 + 7 = 534, then 16555, then 513207. unchecked lets larger values wrap
            // instead of throwing.
            return _firmwareVersion?.Aggregate(17, (hash, b) => unchecked(hash * 31 + b)) ?? 0;
        }

        public override string ToString()
        {
            return $"{VersionNumber}.{Revision}";
        }
    }
}
