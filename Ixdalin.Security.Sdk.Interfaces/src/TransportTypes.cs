namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Transport types enumeration.
    /// </summary>
    public enum TransportTypes
    {
        /// <summary>
        /// Network Transport Type
        /// </summary>
        Network = 0,

        /// <summary>
        /// Cellular Transport Type
        /// </summary>
        Cell,

        /// <summary>
        /// Intrusion Cloud Transport Type
        /// </summary>
        IntrusionCloud
    }
}
