/*
 * Holds the area numbers whose bells are to be silenced. Equality needs an exact type match and
 * compares the lists by ContentEquals, and the hash comes from ContentHash.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Extensions;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
	internal class SilenceBellsOperation {
		#region Properties

		public List<int> AreaNumberList { get; set; }
		#endregion

		#region Equaliy members and hash value
		protected bool Equals(SilenceBellsOperation other) {
			return AreaNumberList.ContentEquals(other.AreaNumberList);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj))
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			// An exact type match is needed, so a derived instance never equals this one.
			if (obj.GetType() != GetType())
				return false;
			return Equals((SilenceBellsOperation)obj);
		}

		public override int GetHashCode() {
			return AreaNumberList.ContentHash();
		}
		#endregion
	}
}
