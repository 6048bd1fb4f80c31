namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents the various states of the panel event log.  SDK consumers can check the current
    /// EventLogState to see if there are any events in the log they have not yet downloaded.
    /// </summary>
    public enum EventLogStates {
        /// <summary>
        /// The log is okay.  There are no events in the log the SDK consumer has not seen.
        /// </summary>
        Ok,


        /// <summary>
        /// The threshold has been exceeded on the panel e.g. a certain percentage of log events are
        /// about to be overwritten.
        /// </summary>
        ThresholdExceeded,


        /// <summary>
        /// The panel event log has exceeded capacity and some log entries have been lost.
        /// </summary>
        Overflow,


        /// <summary>
        /// The current state of the log is unknown and the SDK has not been able to determine what
        /// the state of the panel log is.
        /// </summary>
        Unknown
    }
}
