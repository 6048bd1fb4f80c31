using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for ConnectData
    /// </summary>
    public class ConnectData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectData" /> class.
        /// </summary>
        public ConnectData()
        {
            // All three connection infos are created here so the transport switches and ToString
            // can dereference them without null checks, unless a caller later sets one to null.
            CloudInfo = new CloudInfo();
            NetworkInfo = new NetworkInfo();
            WylessInfo = new WylessInfo();
            // Starts empty so ToString joins to an empty user list rather than failing; assigning
            // null later makes ToString throw.
            PanelUsers = new List<User>();
        }

        /// <summary>
        /// Gets or sets the certificate unique identifier.
        /// </summary>
        /// <value>
        /// The certificate unique identifier.
        /// </value>
        public Guid CertificateGuid { get; set; }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the expiration date.
        /// </summary>
        /// <value>
        /// The expiration date.
        /// </value>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets name of the panel.
        /// </summary>
        /// <value>
        /// The name of the panel.
        /// </value>
        public string PanelName { get; set; }

        /// <summary>
        /// Gets or sets the product id.
        /// </summary>
        /// <value>
        /// The product id.
        /// </value>
        public ProductIds ProductId { get; set; }

        /// <summary>
        /// Gets or sets the network information.
        /// </summary>
        /// <value>
        /// The network information.
        /// </value>
        public NetworkInfo NetworkInfo { get; set; }

        /// <summary>
        /// Gets or sets the wyless information.
        /// </summary>
        /// <value>
        /// The wyless information.
        /// </value>
        public WylessInfo WylessInfo { get; set; }

        /// <summary>
        /// Gets or sets the cloud information.
        /// </summary>
        /// <value>
        /// The cloud information.
        /// </value>
        public CloudInfo CloudInfo { get; set; }

        /// <summary>
        /// Gets or sets the panel users.
        /// </summary>
        /// <value>
        /// The panel users.
        /// </value>
        /// <seealso cref="User" />
        public List<User> PanelUsers { get; set; }

        /// <summary>
        /// Gets the connection user for the specified transport type.
        /// </summary>
        /// <param name="transportType">Type of the transport.</param>
        /// <returns>The mode2 connection user, or null for an unknown transport type.</returns>
        public Mode2ConnectionUsers? GetConnectionUserForTransport(TransportTypes transportType)
        {
            // Stays null for any TransportTypes value the switch does not list, such as a value
            // cast from an int outside the enum.
            Mode2ConnectionUsers? userType = null;
            switch (transportType)
            {
                case TransportTypes.Network:
                    // Passes through the info's own nullable value, so a null result can also mean
                    // the transport is known but has no user set.
                    userType = NetworkInfo.Mode2ConnectionUser;
                    break;
                case TransportTypes.Cell:
                    userType = WylessInfo.Mode2ConnectionUser;
                    break;
                case TransportTypes.IntrusionCloud:
                    userType = CloudInfo.Mode2ConnectionUser;
                    break;
            }
            return userType;
        }

        /// <summary>
        /// Gets the password for the connection user for the specified transport type.
        /// </summary>
        /// <param name="transportType">Type of the transport.</param>
        /// <returns>Password for the connection user.</returns>
        public string GetConnectionUserPasswordForTransport(TransportTypes transportType)
        {
            // Stays null for an unlisted transport type, so callers cannot tell an unknown
            // transport from one that has no passcode.
            string password = null;
            switch (transportType)
            {
                case TransportTypes.Network:
                    // The passcode is returned whether or not Allowed is set on this info.
                    password = NetworkInfo.ConnectionPasscode;
                    break;
                case TransportTypes.Cell:
                    password = WylessInfo.ConnectionPasscode;
                    break;
                case TransportTypes.IntrusionCloud:
                    password = CloudInfo.ConnectionPasscode;
                    break;
            }
            return password;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Each connection info prints through its own ToString, which shows "Not Allowed" when
            // Allowed is false. Users appear by UserIndex only, so two users at 1 and 3 print as
            // "Users: 1,3".
            return $"Panel: {PanelName} ({ProductId}), Valid: {StartDate} - {ExpirationDate}, Network: {NetworkInfo}, FirstWyless: {WylessInfo}, CloudInfo: {CloudInfo}, Users: {string.Join(",", PanelUsers.Select(p => p.UserIndex))}";
        }
    }
}
