using System.Collections.Generic;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class ActivateBellsOperation
    {
        public List<int> AreaNumberList { get; set; }

        /// <summary>
        /// Equality uses only hash codes, and List&lt;T&gt;.GetHashCode is reference-based, so two
        /// operations are equal only when they share the same list instance or both lists are null.
        /// </summary>
        protected bool Equals(ActivateBellsOperation other)
        {
            return GetHashCode() == other.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ActivateBellsOperation) obj);
        }

        /// <summary>
        /// A null list hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (AreaNumberList == null)
                return 0;
            return AreaNumberList.GetHashCode();
        }
    }
}
