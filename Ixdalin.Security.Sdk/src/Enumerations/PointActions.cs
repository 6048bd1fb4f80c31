namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents events the SDK consumer can subscribe to about the results of bypass and unbypass
    /// activity.
    /// </summary>
    public enum PointActions {
        /// <summary>List of faulted and bypassed points.</summary>
        PointStatus = 0x0E,


        /// <summary>Bypass point action.</summary>
        Bypass = 0x12,


        /// <summary>Unbypass point action.</summary>
        Unbypass = 0x13
    }
}
