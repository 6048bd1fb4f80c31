namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// These are the possible commands that can be sent to an output from the SDK.
    /// </summary>
    public enum OutputCommands {
        /// <summary>
        /// Turn the output off.
        /// </summary>
        Off,

        /// <summary>
        /// Turn the output on.
        /// </summary>
        On
    }
}
