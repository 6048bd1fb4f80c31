using System;

namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for CameraAddress Definition
    /// </summary>
    public class CameraAddress
    {
        /// <summary>
        /// Gets or sets the camera number.
        /// </summary>
        /// <value>
        /// The camera number.
        /// </value>
        public int Number { get; set; }

        /// <summary>
        /// Gets or sets the camera URI.
        /// </summary>
        /// <value>
        /// The camera URI.
        /// </value>
        public Uri CameraUri { get; set; }
    }
}
