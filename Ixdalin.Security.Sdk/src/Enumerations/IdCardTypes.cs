namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents the various types of credentials e.gcards that can be configured on a panel.
    /// </summary>
    public enum IdCardTypes {
        /// <summary>
        /// Use to indicate that the IdCard type is not applicable.
        /// </summary>
        NotApplicable = 0xFF,


        /// <summary>
        /// Card is 26 bit format.
        /// </summary>
        Wiegand26BitFormat = 0,


        /// <summary>
        /// Card is 37 bit format.
        /// </summary>
        Wiegand37BitFormat = 3
    }
}
