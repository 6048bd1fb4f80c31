namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for CloudInfo
    /// </summary>
    /// <seealso cref="ConnectionTypeInfoBase" />
    public class CloudInfo : ConnectionTypeInfoBase
    {
        /// <summary>
        /// Gets or sets the panel cloud identifier.
        /// </summary>
        /// <value>
        /// The panel cloud identifier.
        /// </value>
        public string PanelCloudId { get; set; }

        /// <summary>
        /// Gets or sets the panel cloud token.
        /// </summary>
        /// <value>
        /// The panel cloud token.
        /// </value>
        public string PanelCloudToken { get; set; }

		/// <summary>
		/// Gets or sets the override URI.
		/// </summary>
		/// <value>
		/// The override URI.
		/// </value>
		public string OverrideUri { get; set; }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Only Allowed is checked; the identifier text is used whenever it is true, and
            // PanelCloudToken and OverrideUri never appear in the string.
            return !Allowed ? "Not Allowed" : $"PanelCloudId: {PanelCloudId}";
        }
    }
}
