namespace Ixdalin.Security.Sdk._Internal.Commands {
    /// <summary>
    /// The 9-series API SDK identifies four command types - Standard, Event, Batch and Extended.  This enum
    /// is internally used by the API SDK to label a command as standard, event, batch or extended.
    /// </summary>
    internal enum CommandTypes {
        /// <summary>
        /// Identifies the command as standard.  Sent only by the client.
        /// </summary>
        Standard = 0x01,

        /// <summary>
        /// Identifies the command as event.  Sent only by the panel.
        /// </summary>
        Event = 0x02,

        /// <summary>
        /// Identifies the command as batch.  Sent by the client; the panel replies with the same type.
        /// </summary>
        Batch = 0x03,

        /// <summary>
        /// Identifies the command as extended.  Sent by the client; the panel replies with the same type.
        /// </summary>
        Extended = 0x04,
    }
}
