namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Indicates whether the point is bypassed.
    /// </summary>
    public enum PointBypassState {
        /// <summary>
        /// The point is not bypassed.
        /// </summary>
        Unbypassed = 0,


        /// <summary>
        /// The SDK consumer or someone at the panel forced the point to be bypassed.
        /// </summary>
        ForceBypassed = 1,


        /// <summary>
        /// The SDK consumer or someone at the panel manually bypassed the point.
        /// </summary>
        ManuallyBypassed = 2
    }
}
