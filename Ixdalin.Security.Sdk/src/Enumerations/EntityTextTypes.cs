namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// The available entity text types within the panel that the SDK recognizes.
    /// </summary>
    public enum EntityTextTypes {
        /// <summary>Area entity text.</summary>
        Area,

        /// <summary>Camera entity text.</summary>
        Camera,

        /// <summary>Door entity text.</summary>
        Door,

        /// <summary>Output entity text.</summary>
        Output,

        /// <summary>Point entity text.</summary>
        Point,

        /// <summary>User entity text.</summary>
        User
    }
}
