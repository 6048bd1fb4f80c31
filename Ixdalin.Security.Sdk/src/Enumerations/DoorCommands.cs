namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// These are the possible commands that can be sent to a door from the SDK.
    /// </summary>
    public enum DoorCommands {
        /// <summary>
        /// No action.
        /// </summary>
        NoAction,


        /// <summary>
        /// Instructs door to unlock, wait X seconds, and re-lock.
        /// </summary>
        Cycle,


        /// <summary>
        /// Instructs door to unlock.
        /// </summary>
        UnlockDoor,


        /// <summary>
        /// Instructs door to return from unlocked mode.
        /// </summary>
        TerminateUnlockMode,


        /// <summary>
        /// Instructs door to enter secure mode.  This will lock the door and disable all further
        /// input.
        /// </summary>
        Secure,


        /// <summary>
        /// Instructs the door to return from secure mode.
        /// </summary>
        TerminateSecureMode
    }
}
