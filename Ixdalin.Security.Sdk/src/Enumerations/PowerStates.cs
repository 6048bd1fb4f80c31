namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// The available power states within the panel that the SDK recognizes.
    /// </summary>
    public enum PowerStates {
        /// <summary>
        /// The panel is connected to AC and the battery is okay.
        /// </summary>
        Normal,


        /// <summary>
        /// The panel is in a failed state.
        /// </summary>
        Failed,


        /// <summary>
        /// The SDK cannot determine the power state.
        /// </summary>
        Unknown
    }
}
