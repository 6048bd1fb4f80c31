namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents the various image sizes returned from a camera.
    /// </summary>
    internal enum ImageSizes {
        /// <summary>
        /// Return the full size image.
        /// </summary>
        Full = 0,


        /// <summary>
        /// Return a small image.
        /// </summary>
        Small = 1,


        /// <summary>
        /// Return a medium size image.
        /// </summary>
        Medium = 2,


        /// <summary>
        /// Returns a large image.
        /// </summary>
        Large = 3
    }
}
