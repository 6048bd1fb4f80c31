using System.Collections.Generic;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
	/// <summary>
	/// Request to silence the bells in the listed areas.
	/// </summary>
	internal class SilenceBellsOperation {
		#region Properties

		public List<int> AreaNumberList { get; set; }
		#endregion

		#region Equaliy members and hash value
		protected bool Equals(SilenceBellsOperation other) {
			// Equality here is decided by comparing the values that GetHashCode returns.
			return GetHashCode() == other.GetHashCode();
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj))
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			if (obj.GetType() != GetType())
				return false;
			return Equals((SilenceBellsOperation)obj);
		}

		public override int GetHashCode() {
			return AreaNumberList == null ? 0 : AreaNumberList.GetHashCode();
		}
		#endregion
	}
}
