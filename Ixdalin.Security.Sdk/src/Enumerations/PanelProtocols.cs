namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// The possible Emulation Modes that easy series panels support.
    /// </summary>
    public enum PanelProtocols {
        /// <summary>
        /// Remote Phone Service protocol.
        /// </summary>
        RPS = 0x00,


        /// <summary>
        /// Execute functions protocol.
        /// </summary>
        ExecuteFunctions = 0x01,


        /// <summary>
        /// Automation Protocol.
        /// </summary>
        Automation = 0x02
    }
}
