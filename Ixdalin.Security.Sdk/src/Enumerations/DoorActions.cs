namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents possible events that the SDK consumer can subscribe to relating to instructions
    /// sent to a door by the SDK.
    /// </summary>
    public enum DoorActions {
        /// <summary> Instructs door to unlock, wait x seconds, and re-lock. </summary>
        CycleDoor = 0x44,


        /// <summary> Instructs door to unlock. </summary>
        UnlockDoor = 0x45,


        /// <summary> Instructs door to enter secure mode.  This will lock the door and disable all further input. </summary>
        SecureDoor = 0x46
    }
}
