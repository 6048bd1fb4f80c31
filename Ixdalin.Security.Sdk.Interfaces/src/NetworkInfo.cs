namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for NetworkInfo
    /// </summary>
    /// <seealso cref="ConnectionTypeInfoBase" />
    public class NetworkInfo : ConnectionTypeInfoBase
    {
        /// <summary>
        /// Gets or sets the panel ip address.
        /// </summary>
        /// <value>
        /// The panel ip address.
        /// </value>
        public string PanelIpAddress { get; set; }

        /// <summary>
        /// Gets or sets the panel port.
        /// </summary>
        /// <value>
        /// The panel port.
        /// </value>
        public int PanelPort { get; set; }

        /// <summary>
        /// Gets or sets the timeout seconds.
        /// </summary>
        /// <value>
        /// The timeout seconds.
        /// </value>
        public int TimeoutSeconds { get; set; }

        /// <summary>
        /// Gets or sets the data lock code.
        /// This is a 4 character hex code that the panel presents during some network connections.  The user's UiManager
        /// may implement a UI to allow the user to enter the number and will then pass this value back to the SdkNetwork
        /// via this parameter.
        /// </summary>
        /// <value>
        /// The data lock code.
        /// </value>
        public int DataLockCode { get; set; }

        /// <summary>
        /// Gets or sets the encryption key.
        /// </summary>
        /// <value>
        /// The encryption key.
        /// </value>
        public string EncryptionKey { get; set; }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Only address, port and timeout are printed; EncryptionKey, DataLockCode and
            // ConnectionPasscode are left out of the string.
            return !Allowed ? "Not Allowed" : $"PanelIpAddress: {PanelIpAddress}, PanelPort: {PanelPort}, TimeoutSeconds: {TimeoutSeconds}";
        }
    }
}
