/*
 * Holds a three-part version and orders it part by part: major first, then minor, then build. Each
 * part is compared as a number. Every equality and ordering operator, and Equals, goes through
 * CompareTo, so they all agree with it. The hash mixes the same three parts, so equal versions
 * hash alike.
 */
using System;

namespace Ixdalin.Core
{
    /// <summary>
    /// A protocol or firmware version as the panel reports it: major.minor.build.
    /// </summary>
    public struct IxdalinVersion : IComparable<IxdalinVersion>
    {
        public IxdalinVersion(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Build { get; }

        public int CompareTo(IxdalinVersion other)
        {
            // An earlier part decides before any later one. For 1.10.0 against 1.9.5 the
            // comparison stops at minor: 10 > 9, so 1.10.0 is greater even though its build is
            // smaller.
            if (Major != other.Major) return Major.CompareTo(other.Major);
            if (Minor != other.Minor) return Minor.CompareTo(other.Minor);
            return Build.CompareTo(other.Build);
        }

        public static bool operator ==(IxdalinVersion a, IxdalinVersion b) => a.CompareTo(b) == 0;
        public static bool operator !=(IxdalinVersion a, IxdalinVersion b) => a.CompareTo(b) != 0;
        public static bool operator >=(IxdalinVersion a, IxdalinVersion b) => a.CompareTo(b) >= 0;
        public static bool operator <=(IxdalinVersion a, IxdalinVersion b) => a.CompareTo(b) <= 0;
        public static bool operator <(IxdalinVersion a, IxdalinVersion b) => a.CompareTo(b) < 0;
        public static bool operator >(IxdalinVersion a, IxdalinVersion b) => a.CompareTo(b) > 0;

        public override bool Equals(object obj) => obj is IxdalinVersion other && this == other;
        public override int GetHashCode() => HashCode.Combine(Major, Minor, Build);
        public override string ToString() => $"{Major}.{Minor}.{Build}";
    }
}
