/*
 * Value-style record of one alarm memory entry, keyed by area number, item type and item number.
 * Two instances are equal when all three fields match and both have the same exact runtime type,
 * so subclass instances never equal a base instance.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class AlarmMemoryDetail
    {
        public int AreaNumber { get; set; }
        public AlarmEventDetailTypes ItemType { get; set; }
        public int ItemNumber { get; set; }

        protected bool Equals(AlarmMemoryDetail other)
        {
            return AreaNumber == other.AreaNumber && ItemType == other.ItemType && ItemNumber == other.ItemNumber;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AlarmMemoryDetail) obj);
        }

        /// <summary>
        /// Mixes the fields with multiply-by-397 and XOR. Unchecked lets the product wrap instead
        /// of throwing. For example, area 1, an item type of value 2 and item 3 gives 1*397=397,
        /// 397^2=399, then 399*397=158403 and 158403^3=158400.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = AreaNumber;
                hashCode = (hashCode * 397) ^ (int) ItemType;
                hashCode = (hashCode * 397) ^ ItemNumber;
                return hashCode;
            }
        }

        /// <summary>
        /// The static object.Equals returns true for two nulls, false if only one is null, and
        /// otherwise calls the override above.
        /// </summary>
        public static bool operator ==(AlarmMemoryDetail left, AlarmMemoryDetail right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(AlarmMemoryDetail left, AlarmMemoryDetail right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return $"Area {AreaNumber}, {ItemType} {ItemNumber}";
        }
    }
}
