namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Indicates whether the point and area are faulted.
    /// </summary>
    public enum PointFaultStates {
        /// <summary>
        /// The point and area are not faulted.
        /// </summary>
        Normal = 0,


        /// <summary>
        /// The point is bypassed.
        /// </summary>
        Bypassed = 1,


        /// <summary>
        /// The point is faulted.
        /// </summary>
        Faulted = 2
    }
}
