namespace Ixdalin.Security.Sdk.Messages {
    /// <summary>
    /// Indicates whether watch mode is on or off.
    /// </summary>
    public enum WatchModeStates {
        /// <summary>
        /// Watch mode is off.
        /// </summary>
        Off,


        /// <summary>
        /// Watch mode is on.
        /// </summary>
        On
    }
}
