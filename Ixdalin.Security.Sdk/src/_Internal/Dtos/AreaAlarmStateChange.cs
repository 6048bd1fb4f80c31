/*
 * Records one area's alarm list before and after a change, and compares two such records by value:
 * the same area number and both lists holding equal items in the same order. The hash and the ==
 * and != operators follow that same rule, so instances behave as value keys in sets and
 * dictionaries.
 */
#region using

using Ixdalin.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Security.Sdk._Internal.Extensions;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;

#endregion

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class AreaAlarmStateChange
    {
        public int AreaNumber { get; set; }
        public List<Alarm> PreviousAreaAlarmState { get; set; }
        public List<Alarm> NewAreaAlarmState { get; set; }

        protected bool Equals(AreaAlarmStateChange other)
        {
            // All four lists must be set: SequenceEqual throws ArgumentNullException on a null
            // list, while Equals(object) has already ruled out a null or differently typed
            // argument.
            return AreaNumber == other.AreaNumber && PreviousAreaAlarmState.SequenceEqual(other.PreviousAreaAlarmState) && NewAreaAlarmState.SequenceEqual(other.NewAreaAlarmState);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((AreaAlarmStateChange) obj);
        }

        /// <summary>
        /// The hash uses the lists' contents in order, as Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = AreaNumber;
                // With AreaNumber 2 and both lists empty (each hashing to 17), the steps give
                // 2*397 ^ 17 = 779, then 309263 ^ 17 = 309278; unchecked lets the multiplications
                // wrap instead of throwing.
                hashCode = (hashCode*397) ^ PreviousAreaAlarmState.ContentHash();
                hashCode = (hashCode*397) ^ NewAreaAlarmState.ContentHash();
                return hashCode;
            }
        }

        public static bool operator ==(AreaAlarmStateChange left, AreaAlarmStateChange right)
        {
            // This resolves to the static object.Equals, so two nulls are equal, one null is not,
            // and otherwise the Equals(object) override decides.
            return Equals(left, right);
        }

        public static bool operator !=(AreaAlarmStateChange left, AreaAlarmStateChange right)
        {
            return !Equals(left, right);
        }
    }
}
