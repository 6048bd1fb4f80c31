namespace Ixdalin.Security.Sdk.Messages {
    /// <summary>
    /// The two possible types of reports that can be sent.
    /// </summary>
    public enum DiagnosticReports {
        /// <summary>
        /// Sends a test report.
        /// </summary>
        TestReport,


        /// <summary>
        /// Sends a status report.
        /// </summary>
        StatusReport
    }
}
