namespace Ixdalin.Security.Sdk.Interfaces {
    /// <summary>
    /// This interface represents the log you can access to see attempted commands and any responses from the panel.
    /// </summary>
    public interface ISessionLog {
        /// <summary>
        /// Settable so the log can be tagged with the session it records.
        /// </summary>
        int SessionId { get; set; }
        /// <summary>
        /// Records a command sent to the panel together with a readable description.
        /// </summary>
        void LogSend(string command, string description);
        /// <summary>
        /// Records a panel reply with its description, pairing with LogSend.
        /// </summary>
        void LogReply(string reply, string description);
        void Clear();
    }
}
