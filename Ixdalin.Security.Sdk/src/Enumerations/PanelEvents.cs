namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// The possible events a panel consumer can subscribe to in nine series panels.
    /// </summary>
    public enum PanelEvents {
        /// <summary>Area and point state changes.</summary>
        AreaAndPointStateChanges = 0,

        /// <summary>Door state changes.</summary>
        DoorStateChanges = 1,

        /// <summary>Output state changes.</summary>
        OutputStateChanges = 2,

        /// <summary>Panel state changes.</summary>
        PanelStateChanges = 3,

        /// <summary>Camera state changes.</summary>
        CameraStateChanges = 4,

        /// <summary>New event log entries.</summary>
        EventLogEntries = 5,

        /// <summary>User changes.</summary>
        UserChanges = 6,

        /// <summary>Authority map changes</summary>
        AuthorityMaps = 7
    }
}
