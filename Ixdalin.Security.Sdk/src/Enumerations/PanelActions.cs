namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents possible events that the SDK consumer can subscribe to relating to instructions
    /// sent to the panel by the SDK.
    /// </summary>
    public enum PanelActions {
        /// <summary>
        /// Changed date and time.
        /// </summary>
        ChangeDateAndTime = 0x1D,

        /// <summary>
        /// User changed his pass code.
        /// </summary>
        ChangeUserPasscode = 0x1E,

        /// <summary>
        /// Added or modified a user.
        /// </summary>
        AddModifyUser = 0x1F,

        /// <summary>
        /// Deleted a user.
        /// </summary>
        DeleteUser = 0x20,

        /// <summary>
        /// Changed an sked.
        /// </summary>
        ChangeSked = 0x21,

        /// <summary>
        /// An extension to the closing window was granted.
        /// </summary>
        ExtendClosingWindow = 0x23,

        /// <summary>
        /// A diagnostic history report was generated.
        /// </summary>
        GetHistory = 0x2A
    }
}
