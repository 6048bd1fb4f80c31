namespace Ixdalin.Security.Sdk._Internal.Operations
{
    using System.Collections.Generic;
    using Ixdalin.Security.Sdk._Internal.Extensions;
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
        /// Two operations are equal when they have the same areas in the same order (or both
        /// null lists), the same command and the same TryForceIfFails.
        /// </summary>
        protected bool Equals(AreaOperation other)
        {
            return AreaNumberList.ContentEquals(other.AreaNumberList) && AreaCommand == other.AreaCommand && TryForceIfFails == other.TryForceIfFails;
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
                // Hashes the area numbers in order, so separate lists with the same area numbers
                // give the same hash.
                var hashCode = AreaNumberList.ContentHash();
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
