namespace Ixdalin.Security.Sdk._Internal.Operations
{
    using System.Collections.Generic;
    using Ixdalin.Security.Sdk.Enumerations;

    internal class AreaOperation : ITrackableOperation
    {
        public List<int> AreaNumberList { get; set; }
        public AreaCommands AreaCommand { get; set; }
        public bool TryForceIfFails { get; set; }

        public override string ToString()
        {
            return $"{AreaCommand} Areas {string.Join(",", AreaNumberList)}, TryForceIfFails: {TryForceIfFails}";
        }

        /// <summary>
        /// Two operations count as equal when their hash codes match, so different values whose
        /// hashes collide also compare equal.
        /// </summary>
        protected bool Equals(AreaOperation other)
        {
            return GetHashCode() == other.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AreaOperation)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // List<int> does not override GetHashCode, so this hashes the list reference: two
                // separate lists with the same area numbers give different hashes.
                var hashCode = (AreaNumberList != null ? AreaNumberList.GetHashCode() : 0);
                // The multiply by 397 and XOR mix each field in, and unchecked lets the product
                // wrap instead of throwing on overflow.
                hashCode = (hashCode * 397) ^ (int)AreaCommand;
                hashCode = (hashCode * 397) ^ TryForceIfFails.GetHashCode();
                return hashCode;
            }
        }

        public long TrackingId { get; set; }
    }
}
