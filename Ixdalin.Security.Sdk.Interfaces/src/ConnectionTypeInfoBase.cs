using Ixdalin.Core.Enumerations;

namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for ConnectionTypeInfoBase
    /// </summary>
    public class ConnectionTypeInfoBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether [allowed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allowed]; otherwise, <c>false</c>.
        /// </value>
        public bool Allowed { get; set; }

        /// <summary>
        /// Gets or sets the connection passcode.
        /// </summary>
        /// <value>
        /// The connection passcode.
        /// </value>
        public string ConnectionPasscode { get; set; }

        /// <summary>
        /// Gets or sets the mode2 connection user.
        /// </summary>
        /// <value>
        /// The mode2 connection user.
        /// </value>
        public Mode2ConnectionUsers? Mode2ConnectionUser { get; set; }
    }
}
