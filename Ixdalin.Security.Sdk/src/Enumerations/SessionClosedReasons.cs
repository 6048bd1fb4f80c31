namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// The possible reasons a session between the SDK and the panel can close.  These possible
    /// reasons can be used to determine what action the SDK consumer should follow.
    /// </summary>
    public enum SessionClosedReasons {
        /// <summary>
        /// This indicates the user called DisconnectAsync().
        /// </summary>
        UserDisconnected,


        /// <summary>
        /// This indicates a network error or other event occurred that has closed the session
        /// beyond the control of the SDK consumer.
        /// </summary>
        ConnectionLost
    }
}
