namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for WylessInfo
    /// </summary>
    /// <seealso cref="ConnectionTypeInfoBase" />
    public class WylessInfo : ConnectionTypeInfoBase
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
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            // When Allowed is true only the address and port are printed; ConnectionPasscode is
            // left out.
            return !Allowed ? "Not Allowed" : $"PanelIpAddress: {PanelIpAddress}, PanelPort: {PanelPort}";
        }
    }
}
