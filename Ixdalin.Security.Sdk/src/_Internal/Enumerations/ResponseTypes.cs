namespace Ixdalin.Security.Sdk._Internal.Enumerations {
    /// <summary>
    /// The three response types.
    /// </summary>
    public enum ResponseTypes {
        /// <summary>
        /// Ack response.
        /// </summary>
        Ack = 0xFC,


        /// <summary>
        /// Nak response.
        /// </summary>
        Nak = 0xFD,


        /// <summary>
        /// Data response.
        /// </summary>
        Data = 0xFE
    }
}
