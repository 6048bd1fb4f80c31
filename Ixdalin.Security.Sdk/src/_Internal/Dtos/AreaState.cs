/*
 * Holds one area's readiness, arming state, alarm bit mask and alarm list. Value equality and
 * hashing use the number, readiness, arming state and mask but not the Alarms list, so two states
 * that differ only in their lists compare equal. The shorter constructors chain to the full one
 * with a mask of 0 and a new empty list.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// Simple DTO containing panel supplied area state data
    /// </summary>
    internal class AreaState
    {
        /// <summary>
        /// Defaults an area to ready, with AreaArmingStates.NotSet, no alarm bits and an empty
        /// alarm list.
        /// </summary>
        public AreaState(int areaNumber)
            :this(areaNumber, true, AreaArmingStates.NotSet, 0, new List<Alarm>())
        {}

        public AreaState(int areaNumber, bool isReady, AreaArmingStates areaArmingState)
            :this(areaNumber, isReady, areaArmingState, 0, new List<Alarm>())
        {}

        public AreaState(int areaNumber, bool isReady, AreaArmingStates areaArmingState, ushort alarmMask, List<Alarm> alarms)
        {
            AreaNumber = areaNumber;
            IsReady = isReady;
            AreaArmingState = areaArmingState;
            Alarms = alarms;
            AlarmMask = alarmMask;
        }

        public int AreaNumber { get; set; }
        public bool IsReady { get; set; }
        public AreaArmingStates AreaArmingState { get; set; }
        public List<Alarm> Alarms { get; set; }
        public ushort AlarmMask { get; set; }

        /// <summary>
        /// Leaves Alarms out, so the mask alone stands for alarm content when states are compared.
        /// </summary>
        protected bool Equals(AreaState other)
        {
            return AreaNumber == other.AreaNumber && IsReady == other.IsReady && AreaArmingState == other.AreaArmingState && AlarmMask == other.AlarmMask;
        }

        /// <summary>
        /// The exact GetType check makes an instance of a derived type never equal to a base
        /// AreaState, even when every field matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AreaState) obj);
        }

        /// <summary>
        /// The same four fields as Equals are mixed in with the multiplier 397, and unchecked lets
        /// any overflow wrap around. For example, area 1 and ready true give (1*397) ^ 1 = 396
        /// before the arming state and mask are mixed in. The fields are settable, so changing one
        /// alters the hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = AreaNumber;
                hashCode = (hashCode*397) ^ IsReady.GetHashCode();
                hashCode = (hashCode*397) ^ (int) AreaArmingState;
                hashCode = (hashCode*397) ^ AlarmMask.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Calls the static object.Equals, which returns true for two nulls and false for one null
        /// before it reaches the virtual Equals.
        /// </summary>
        public static bool operator ==(AreaState left, AreaState right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(AreaState left, AreaState right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return $"Area: {AreaNumber}, AreaState: {AreaArmingState}, Ready: {IsReady}, Alarms: {AlarmMask}";
        }
    }
}
