/*
 * Asks for the listed areas to be put into a watch mode state and gives that request value
 * equality. Two operations are equal when their area lists match by ContentEquals and their states
 * are the same, and the hash mixes both. ToString prints the state and the areas for logs and
 * error messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Security.Sdk._Internal.Extensions;
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    public class SetWatchModeStateOperation {
        #region Properties

        public List<int> AreaNumberList { get; set; }
        public WatchModeStates WatchModeState { get; set; }

        #endregion


        #region Equaliy members and hash values

        public override string ToString()
        {
            // A null list prints as empty; for example, state X with areas [1,2] gives "WatchMode:
            // X (1,2)", and with a null list it gives "WatchMode: X ()".
            return $"WatchMode: {WatchModeState} ({string.Join(",", AreaNumberList ?? new List<int>())})";
        }
		
        protected bool Equals(SetWatchModeStateOperation other) {
            return AreaNumberList.ContentEquals(other.AreaNumberList) && WatchModeState == other.WatchModeState;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match is needed, so a derived operation never equals this one.
            if (obj.GetType() != GetType())
                return false;
            return Equals((SetWatchModeStateOperation) obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Combines the hash of the area numbers in order and the state by multiplying by 397
                // and applying XOR; unchecked lets the multiplication wrap on overflow instead of
                // throwing.
                return (AreaNumberList.ContentHash() * 397) ^ (int) WatchModeState;
            }
        }

		/// <summary>
		/// The static object Equals checks for nulls before calling the override, so two nulls
		/// compare equal.
		/// </summary>
		public static bool operator ==(SetWatchModeStateOperation left, SetWatchModeStateOperation right) {
            return Equals(left, right);
        }

        public static bool operator !=(SetWatchModeStateOperation left, SetWatchModeStateOperation right) {
            return !Equals(left, right);
        }

		#endregion
	}
}
