namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents the possible connection states between the SDK and a panel.
    /// </summary>
    public enum ConnectionStates {
        /// <summary>
        /// The SDK is disconnected (not connected) from the panel.
        /// </summary>
        Disconnected = 0,


        /// <summary>
        /// The SDK is in the process of connecting to the panel.
        /// </summary>
        AttemptingConnection = 1,


        /// <summary>
        /// The SDK is connected to the panel.   Communication between the two is now ongoing.  The
        /// session is established at this state.
        /// </summary>
        Connected = 2,


        /// <summary>
        /// The SDK is in the process of disconnecting from the panel.  The session is in the process
        /// of being closed at this state.
        /// </summary>
        Disconnecting = 3
    }
}
