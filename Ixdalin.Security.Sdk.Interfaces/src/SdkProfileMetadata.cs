using System;
using System.Collections.Generic;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for SDK profile metadata
    /// </summary>
    public class SdkProfileMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SdkProfileMetadata"/> class.
        /// </summary>
        public SdkProfileMetadata()
        {
            // Every list starts empty here.
            AreaText = new List<EntityText>();
            CameraText = new List<EntityText>();
            CameraAddressList = new List<CameraAddress>();
            DoorText = new List<EntityText>();
            OutputText = new List<EntityText>();
            PointAreaList = new List<PointArea>();
            PointText = new List<EntityText>();
            PanelUserText = new List<EntityText>();
			// The dictionary holds one URI per transport type, so adding a second entry for the
			// same TransportTypes key with Add throws, while the indexer replaces the first entry.
			EnabledConnections = new Dictionary<TransportTypes, string>();
        }

        /// <summary>
        /// Gets or sets the name of the panel.
        /// </summary>
        /// <value>
        /// The name of the panel.
        /// </value>
        public string PanelName { get; set; }

        /// <summary>
        /// Gets or sets the product identifier.
        /// </summary>
        /// <value>
        /// The product identifier.
        /// </value>
        public ProductIds ProductId { get; set; }

        /// <summary>
        /// Gets or sets the type of the certificate.
        /// </summary>
        /// <value>
        /// The type of the certificate.
        /// </value>
        public string CertificateType { get; set; }

		/// <summary>
		/// Gets or sets the enabled pairs of connection channel/URI pairs as configured in the panel
		/// </summary>
		/// <value>
		/// The connection.
		/// </value>
		public IDictionary<TransportTypes, string> EnabledConnections { get; set; }

        /// <summary>
        /// Gets or sets the area text.
        /// </summary>
        /// <value>
        /// The area text.
        /// </value>
        /// <seealso cref="EntityText"/>
        public List<EntityText> AreaText { get; set; }

        /// <summary>
        /// Gets or sets the camera text.
        /// </summary>
        /// <value>
        /// The camera text.
        /// </value>
        /// <seealso cref="EntityText"/>
        public List<EntityText> CameraText { get; set; }

        /// <summary>
        /// Gets or sets the camera addresses.
        /// </summary>
        ///<value>
        /// The camera addresses.
        /// </value>
        /// <seealso cref="CameraAddress"/>
        public List<CameraAddress> CameraAddressList { get; set; }

        /// <summary>
        /// Gets or sets the door text.
        /// </summary>
        /// <value>
        /// The door text.
        /// </value>
        /// <seealso cref="EntityText"/>
        public List<EntityText> DoorText { get; set; }

        /// <summary>
        /// Gets or sets the output text.
        /// </summary>
        /// <value>
        /// The output text.
        /// </value>
        /// <seealso cref="EntityText"/>
        public List<EntityText> OutputText { get; set; }

        /// <summary>
        /// Gets or sets the panel user text.
        /// </summary>
        /// <value>
        /// The panel user text.
        /// </value>
        /// <seealso cref="EntityText" />
        public List<EntityText> PanelUserText { get; set; }

        /// <summary>
        /// Gets or sets the point text.
        /// </summary>
        /// <value>
        /// The point text.
        /// </value>
        /// <seealso cref="EntityText"/>
        public List<EntityText> PointText { get; set; }

        /// <summary>
        /// Gets or sets the point area list.
        /// </summary>
        /// <value>
        /// The point area list.
        /// </value>
        /// <seealso cref="PointArea"/>
        public List<PointArea> PointAreaList { get; set; }

        /// <summary>
        /// Gets or sets the start date (R23 NCCA certificates only).
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the expiration date (R23 NCCA certificates only).
        /// </summary>
        /// <value>
        /// The expiration date.
        /// </value>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Only the identity fields are printed; the entity text lists, camera addresses,
            // enabled connections and certificate dates are left out.
            return $"PanelName: {PanelName}, ProductId: {ProductId}, CertificateType: {CertificateType}";
        }
    }
}
