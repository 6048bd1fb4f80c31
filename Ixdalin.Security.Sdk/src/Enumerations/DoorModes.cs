namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents the state of the door as well as all the assigned points.
    /// </summary>
    public enum DoorModes {
        /// <summary>
        /// The door and all assigned points are inactive.
        /// </summary>
        Inactive = 0,


        /// <summary>
        /// The door and points are locked.
        /// </summary>
        Locked = 1,


        /// <summary>
        /// The door and points are unlocked.
        /// </summary>
        Unlocked = 2,


        /// <summary>
        /// The door is in secure mode.
        /// </summary>
        Secure = 3,


        /// <summary>
        /// The door is in Learn mode.
        /// </summary>
        Learn = 4,


        /// <summary>
        /// A point assigned to the door is missing.
        /// </summary>
        Missing = 5,


        /// <summary>
        /// The door is cycling i.e. unlocking and locking.
        /// </summary>
        Cycling = 6
    }
}
