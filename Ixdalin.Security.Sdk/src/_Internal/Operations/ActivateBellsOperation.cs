using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Extensions;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class ActivateBellsOperation
    {
        public List<int> AreaNumberList { get; set; }

        /// <summary>
        /// Equality compares the area numbers in order; two null lists count as equal, a null list
        /// and a non-null list do not.
        /// </summary>
        protected bool Equals(ActivateBellsOperation other)
        {
            return AreaNumberList.ContentEquals(other.AreaNumberList);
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
            return AreaNumberList.ContentHash();
        }
    }
}
